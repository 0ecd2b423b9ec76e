// Stand-in for QuestPDF (not served here): the licence setting, the container contract and text
// styles that the payslip generator uses. Layout and drawing are in Elements.cs, on PDFsharp.
namespace QuestPDF
{
    public static class Settings
    {
        /// <summary>
        /// Must be set before a document is generated.
        /// </summary>
        public static Infrastructure.LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType
    {
        Community,
        Professional,
        Enterprise
    }

    /// <summary>
    /// A place in the layout that takes one child, set by the fluent calls in QuestPDF.Fluent.
    /// </summary>
    public interface IContainer
    {
    }

    public interface IDocumentContainer
    {
        void Page(Action<Fluent.PageDescriptor> handler);
    }

    public class TextStyle
    {
        internal float Size { get; private init; } = 12;

        public static TextStyle Default { get; } = new();

        public TextStyle FontSize(float size) => new() { Size = size };
    }
}

namespace QuestPDF.Helpers
{
    public record PageSize(float Width, float Height);

    public static class PageSizes
    {
        public static PageSize A4 { get; } = new(595.28f, 841.89f);
    }

    public static class Colors
    {
        public static class Blue
        {
            public const string Darken2 = "#1976D2";
            public const string Lighten5 = "#E3F2FD";
        }

        public static class Red
        {
            public const string Darken2 = "#D32F2F";
        }

        public static class Green
        {
            public const string Darken2 = "#388E3C";
        }

        public static class Grey
        {
            public const string Medium = "#9E9E9E";
            public const string Lighten1 = "#BDBDBD";
        }
    }
}
