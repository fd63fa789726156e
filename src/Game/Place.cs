namespace SCH1_StackLimitPlus.Game;

/// <summary>Where a slot is. The stations come last, from DryingRack on (see LimitResolver.IsStation).</summary>
public enum Place
{
    Pockets, Storage, Vehicles, Deliveries, Npcs,
    DryingRack, BrickPress, Cauldron, ChemistryStation, LabOven, MixingStation, PackagingStation,
}
