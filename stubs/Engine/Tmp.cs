// Stand-in for TextMeshPro under its Il2Cpp names (Il2CppTMPro): text components as plain data with
// an estimated preferred width, and an input field whose typing the start drives through Type().
// No fonts, no drawing.
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Il2CppTMPro
{
    public class TMP_FontAsset : Object { }

    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8 }

    public enum VerticalAlignmentOptions { Top = 0x100, Middle = 0x200, Bottom = 0x400, Midline = 0x800 }

    /// <summary>A horizontal and a vertical option together.</summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101, Top = 0x102, TopRight = 0x104,
        Left = 0x201, Center = 0x202, Right = 0x204,
        BottomLeft = 0x401, Bottom = 0x402, BottomRight = 0x404,
        MidlineLeft = 0x801, Midline = 0x802, MidlineRight = 0x804
    }

    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public class TMP_Text : MaskableGraphic
    {
        private static readonly Regex Tag = new("<[^>]*>");

        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public float characterSpacing { get; set; }

        /// <summary>An estimate: the widest line's characters, rich-text tags left out, at half the font size each.</summary>
        public float preferredWidth => (text ?? "").Split('\n').Max(line => Tag.Replace(line, "").Length) * fontSize * 0.5f;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        public class SelectionEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        private string _text = "";

        /// <summary>Setting a different text fires onValueChanged; the text component shows it.</summary>
        public string text
        {
            get => _text;
            set
            {
                if ((value ?? "") == _text) return;
                SetTextWithoutNotify(value);
                onValueChanged.Invoke(_text);
            }
        }

        public void SetTextWithoutNotify(string input)
        {
            _text = input ?? "";
            if (textComponent is not null) textComponent.text = _text;
        }

        public ContentType contentType { get; set; }
        /// <summary>0 = no limit.</summary>
        public int characterLimit { get; set; }
        public RectTransform textViewport { get; set; }
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public TMP_FontAsset fontAsset { get; set; }
        public float pointSize { get; set; }
        public Color caretColor { get; set; }
        public bool customCaretColor { get; set; }
        public Color selectionColor { get; set; }
        public int caretWidth { get; set; } = 1;
        public bool isFocused { get; private set; }

        public SelectionEvent onSelect { get; set; } = new();
        public SelectionEvent onDeselect { get; set; } = new();
        public SubmitEvent onEndEdit { get; set; } = new();
        public OnChangeEvent onValueChanged { get; set; } = new();

        // host: what a user does: select the field, type text over its contents (kept to what the
        // content type and character limit allow), press Enter and leave. False when the field
        // does not take input.
        public bool Type(string input)
        {
            if (!IsInteractable()) return false;
            isFocused = true;
            onSelect.Invoke(_text);
            text = Filter(input ?? "");
            onEndEdit.Invoke(_text);
            isFocused = false;
            onDeselect.Invoke(_text);
            return true;
        }

        private string Filter(string input)
        {
            var kept = new StringBuilder();
            foreach (var ch in input)
            {
                bool digit = ch is >= '0' and <= '9', sign = ch == '-' && kept.Length == 0;
                bool ok = contentType switch
                {
                    ContentType.IntegerNumber => digit || sign,
                    ContentType.DecimalNumber => digit || sign || ch == '.' && !kept.ToString().Contains('.'),
                    _ => true
                };
                if (ok && (characterLimit <= 0 || kept.Length < characterLimit)) kept.Append(ch);
            }
            return kept.ToString();
        }
    }
}
