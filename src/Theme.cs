/*
 * Holds a fixed set of five named colour palettes, each parsed from hex strings in the private
 * constructor, so All is the only source of themes. The caption colours are chosen by comparing
 * Name with literal names, so renaming an entry in All changes its caption too.
 */
using System.Drawing;

namespace RenveVex
{
    internal sealed class Theme
    {
        public readonly string Name;
        public readonly Color Accent, Background, Surface, Text, Border;
        private Theme(string name, string accent, string background, string surface, string text, string border)
        {
            Name = name; Accent = ColorTranslator.FromHtml(accent); Background = ColorTranslator.FromHtml(background);
            Surface = ColorTranslator.FromHtml(surface); Text = ColorTranslator.FromHtml(text); Border = ColorTranslator.FromHtml(border);
        }
        /// <summary>
        /// A name with no match here, such as the last entry in All, falls back to a white caption.
        /// </summary>
        public Color Caption
        {
            get
            {
                if (Name == "테크") return ColorTranslator.FromHtml("#143D79");
                if (Name == "귀여운") return Accent;
                if (Name == "오피스") return ColorTranslator.FromHtml("#E5E7EB");
                if (Name == "베이직") return ColorTranslator.FromHtml("#F3EEDf");
                return Color.White;
            }
        }
        /// <summary>
        /// The two themes with dark captions get white caption text, and every other theme uses its
        /// own Text colour.
        /// </summary>
        public Color CaptionText { get { return Name == "테크" || Name == "귀여운" ? Color.White : Text; } }
        /// <summary>
        /// Returns Name so that controls listing themes show the name.
        /// </summary>
        public override string ToString() { return Name; }
        public static readonly Theme[] All = {
            new Theme("오피스", "#66717F", "#F0F1F3", "#FFFFFF", "#303842", "#CDD5DF"),
            new Theme("귀여운", "#BF477D", "#FFF2F7", "#FFFBFD", "#66364D", "#EBC4D6"),
            new Theme("테크", "#164EA1", "#E8EFFA", "#F8FBFF", "#123365", "#BCCFE9"),
            new Theme("베이직", "#827454", "#FAF7EF", "#FFFFFF", "#494438", "#D7DADD"),
            new Theme("깔끔한", "#416BA4", "#FFFFFF", "#FFFFFF", "#273342", "#DDE1E6")
        };
    }
}
