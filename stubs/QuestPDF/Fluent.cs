// Stand-in for QuestPDF's fluent API: the document, page, column, row, table and text builders and
// the container calls that the payslip generator makes. Each call adds an element from
// Elements.cs; Document.GeneratePdf lays them out on pages and draws them with PDFsharp.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Drawing;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>
/// A second child set on the same container replaces the first in this stub, whereas QuestPDF
/// throws when a single-child container already holds a child.
/// </summary>
public class Document : IDocumentContainer
{
    private readonly List<PageDescriptor> _pages = new();

    private Document() { }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(document);
        return document;
    }

    public void Page(Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        _pages.Add(page);
    }

    /// <summary>
    /// Content that does not fit on one page goes on to the next; header and footer repeat on every
    /// page, and the page numbers count across the whole document.
    /// </summary>
    public byte[] GeneratePdf()
    {
        if (Settings.License is null)
            throw new InvalidOperationException("Set QuestPDF.Settings.License before generating a document.");
        DejaVuFontResolver.Install();

        var measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
        var laidOut = new List<(PageDescriptor Page, LayoutContext Ctx, Element Body)>();
        foreach (var page in _pages)
        {
            var ctx = new LayoutContext(measure, page.TextStyle.Size);
            var width = page.PageSize.Width - 2 * page.PageMargin;
            var available = page.PageSize.Height - 2 * page.PageMargin
                - page.HeaderSlot.Measure(ctx, width) - page.FooterSlot.Measure(ctx, width);
            Element? rest = page.ContentSlot;
            while (rest is not null)
            {
                var (fit, next) = rest.Split(ctx, width, available);
                // When a body cannot fit any part on a page, this stub places it whole on a page
                // of its own and goes on; QuestPDF instead stops with a layout exception.
                laidOut.Add((page, ctx, fit ?? rest));
                rest = fit is null ? null : next;
            }
        }

        using var pdf = new PdfDocument();
        for (var n = 0; n < laidOut.Count; n++)
        {
            var (page, ctx, body) = laidOut[n];
            var pdfPage = pdf.AddPage();
            pdfPage.Width = XUnit.FromPoint(page.PageSize.Width);
            pdfPage.Height = XUnit.FromPoint(page.PageSize.Height);
            using var gfx = XGraphics.FromPdfPage(pdfPage);
            ctx.Graphics = gfx;
            ctx.PageNumber = n + 1;
            ctx.TotalPages = laidOut.Count;

            var m = page.PageMargin;
            var width = page.PageSize.Width - 2 * m;
            var headerHeight = page.HeaderSlot.Measure(ctx, width);
            var footerHeight = page.FooterSlot.Measure(ctx, width);
            page.HeaderSlot.Draw(ctx, m, m, width, headerHeight);
            body.Draw(ctx, m, m + headerHeight, width, body.Measure(ctx, width));
            page.FooterSlot.Draw(ctx, m, page.PageSize.Height - m - footerHeight, width, footerHeight);
            ctx.Graphics = measure;
        }

        using var stream = new MemoryStream();
        pdf.Save(stream, false);
        return stream.ToArray();
    }
}

public class PageDescriptor
{
    internal PageSize PageSize { get; private set; } = PageSizes.A4;
    internal float PageMargin { get; private set; }
    internal TextStyle TextStyle { get; private set; } = TextStyle.Default;
    internal Slot HeaderSlot { get; } = new();
    internal Slot ContentSlot { get; } = new();
    internal Slot FooterSlot { get; } = new();

    public void Size(PageSize size) => PageSize = size;
    public void Margin(float value) => PageMargin = value;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => TextStyle = handler(TextStyle);
    public IContainer Header() => HeaderSlot;
    public IContainer Content() => ContentSlot;
    public IContainer Footer() => FooterSlot;
}

public class ColumnDescriptor
{
    internal List<Element> Items { get; } = new();

    public IContainer Item()
    {
        var slot = new Slot();
        Items.Add(slot);
        return slot;
    }
}

public class RowDescriptor
{
    internal List<(bool Constant, float Size, Element Item)> Items { get; } = new();

    public IContainer RelativeItem(float size = 1) => Add(false, size);
    public IContainer ConstantItem(float size) => Add(true, size);

    private Slot Add(bool constant, float size)
    {
        var slot = new Slot();
        Items.Add((constant, size, slot));
        return slot;
    }
}

public class TableDescriptor
{
    internal TableElement Table { get; } = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Table.Columns));

    public IContainer Cell()
    {
        var slot = new Slot();
        Table.Cells.Add(slot);
        return slot;
    }
}

public class TableColumnsDefinitionDescriptor
{
    private readonly List<float> _columns;

    internal TableColumnsDefinitionDescriptor(List<float> columns) => _columns = columns;

    public void RelativeColumn(float size = 1) => _columns.Add(size);
}

public class TextDescriptor
{
    internal TextElement Text { get; } = new();

    public TextSpanDescriptor Span(string text) => Add(new TextSpan { Text = text });
    public TextSpanDescriptor CurrentPageNumber() => Add(new TextSpan { Dynamic = ctx => ctx.PageNumber.ToString() });
    public TextSpanDescriptor TotalPages() => Add(new TextSpan { Dynamic = ctx => ctx.TotalPages.ToString() });

    private TextSpanDescriptor Add(TextSpan span)
    {
        Text.Spans.Add(span);
        return new TextSpanDescriptor(span);
    }
}

public class TextSpanDescriptor
{
    private readonly TextSpan _span;

    internal TextSpanDescriptor(TextSpan span) => _span = span;

    public TextSpanDescriptor Bold()
    {
        _span.Bold = true;
        return this;
    }

    public TextSpanDescriptor FontSize(float size)
    {
        _span.Size = size;
        return this;
    }

    public TextSpanDescriptor FontColor(string color)
    {
        _span.Color = color;
        return this;
    }
}

public class LineDescriptor
{
    private readonly LineElement _line;

    internal LineDescriptor(LineElement line) => _line = line;

    public LineDescriptor LineColor(string color)
    {
        _line.Color = color;
        return this;
    }
}

public static class ContainerExtensions
{
    private static T Attach<T>(IContainer container, T element) where T : Element
    {
        ((Slot)container).Child = element;
        return element;
    }

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Padding(this IContainer container, float value) => Attach(container, new PaddingElement(value, value, value, value));
    public static IContainer PaddingVertical(this IContainer container, float value) => Attach(container, new PaddingElement(0, value, 0, value));
    public static IContainer PaddingTop(this IContainer container, float value) => Attach(container, new PaddingElement(0, value, 0, 0));
    public static IContainer Background(this IContainer container, string color) => Attach(container, new BackgroundElement(color));
    public static IContainer BorderTop(this IContainer container, float value) => Attach(container, new BorderElement(value));
    public static IContainer AlignRight(this IContainer container) => Attach(container, new AlignRightElement());

    /// <summary>
    /// Colours the border set by the call before it.
    /// </summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        if (container is BorderElement border) border.Color = color;
        return container;
    }

    public static LineDescriptor LineHorizontal(this IContainer container, float thickness) => new(Attach(container, new LineElement(thickness)));

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var column = new ColumnDescriptor();
        handler(column);
        Attach(container, new ColumnElement(column.Items));
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var row = new RowDescriptor();
        handler(row);
        Attach(container, new RowElement(row.Items));
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var table = new TableDescriptor();
        handler(table);
        Attach(container, table.Table);
    }

    public static TextSpanDescriptor Text(this IContainer container, string text)
    {
        var descriptor = new TextDescriptor();
        Attach(container, descriptor.Text);
        return descriptor.Span(text);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var descriptor = new TextDescriptor();
        handler(descriptor);
        Attach(container, descriptor.Text);
    }
}
