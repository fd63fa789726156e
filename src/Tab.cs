/*
 * Base class for one menu tab: its title, whether it shows on the phone and whether it is
 * available, plus Build and Refresh hooks. Commit applies a settings change and announces it only
 * when this side may edit, and ScrollBody gives tabs a padded scrolling list to fill.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SCH1_StackLimitPlus.UI
{
    public abstract class Tab
    {
        public abstract string Title { get; }
        public virtual bool PhoneVisible { get { return true; } }
        public virtual bool Available { get { return true; } }

        public abstract void Build(RectTransform content, bool phone);
        public virtual void Refresh() { }

        protected static bool ReadOnly { get { return Core.IsClient; } }

        protected static void Commit(Action<Settings.ModSettings> change)
        {
            // On a client, changes are dropped before touching Core.Settings, so neither the
            // change nor the change notice happens.
            if (ReadOnly) return;
            change(Core.Settings);
            Core.SettingsChanged();
        }

        protected static RectTransform ScrollBody(RectTransform content, bool phone)
        {
            RectTransform list;
            ScrollRect scroll = UiFactory.ScrollList(content, out list);
            UiFactory.Stretch(scroll.GetComponent<RectTransform>(), 0, 0, 0, 0);
            // Phone tabs get 12 units of side and bottom padding instead of Theme.Pad's 20, and 4
            // at the top in both cases.
            int pad = (int)(phone ? 12 : Theme.Pad);
            list.GetComponent<VerticalLayoutGroup>().padding = new RectOffset(pad, pad, 4, pad);
            return list;
        }
    }
}
