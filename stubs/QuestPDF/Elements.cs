// Stand-in for QuestPDF's layout engine: own code that measures, splits across pages and draws the
// elements built by QuestPDF.Fluent, using PDFsharp and DejaVu Sans (Debian's fonts-dejavu-core).
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using QuestPDF.Infrastructure;

namespace QuestPDF.Drawing;

/// <summary>
/// What a layout pass needs: the graphics to measure or draw with, the page's default text size and
/// the page numbers that text may show.
/// </summary>
internal sealed class LayoutContext(XGraphics graphics, float defaultSize)
{
    public XGraphics Graphics { get; set; } = graphics;
    public float DefaultSize { get; } = defaultSize;
    public int PageNumber { get; set; } = 1;
    public int TotalPages { get; set; } = 1;
}

internal abstract class Element
{
    /// <summary>
    /// The height the element takes at the given width.
    /// </summary>
    public abstract float Measure(LayoutContext ctx, float width);

    /// <summary>
    /// The width the element needs, at most the given width.
    /// </summary>
    public virtual float NaturalWidth(LayoutContext ctx, float width) => width;

    public abstract void Draw(LayoutContext ctx, float x, float y, float width, float height);

    /// <summary>
    /// Splits off the part that fits in the available height. Remainder is null when all of it fits;
    /// Fit is null when nothing does. Elements that can't be divided go whole or not at all.
    /// </summary>
    public virtual (Element? Fit, Element? Remainder) Split(LayoutContext ctx, float width, float available)
        => SplitWhole(ctx, width, available);

    protected (Element? Fit, Element? Remainder) SplitWhole(LayoutContext ctx, float width, float available)
        => Measure(ctx, width) <= available + 0.01f ? (this, null) : (null, this);

    protected static XColor ToColor(string hex)
    {
        var rgb = Convert.ToInt32(hex.TrimStart('#'), 16);
        return XColor.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
    }
}

/// <summary>
/// A container with one child; an empty one takes no space.
/// </summary>
internal class Slot : Element, IContainer
{
    public Element? Child { get; set; }

    public override float Measure(LayoutContext ctx, float width) => Child?.Measure(ctx, width) ?? 0;
    public override float NaturalWidth(LayoutContext ctx, float width) => Child?.NaturalWidth(ctx, width) ?? 0;
    public override void Draw(LayoutContext ctx, float x, float y, float width, float height) => Child?.Draw(ctx, x, y, width, height);

    public override (Element? Fit, Element? Remainder) Split(LayoutContext ctx, float width, float available)
        => Child is null ? (this, null) : Child.Split(ctx, width, available);
}

internal sealed class PaddingElement(float left, float top, float right, float bottom) : Slot
{
    public override float Measure(LayoutContext ctx, float width) => top + bottom + base.Measure(ctx, width - left - right);
    public override float NaturalWidth(LayoutContext ctx, float width) => left + right + base.NaturalWidth(ctx, width - left - right);

    public override void Draw(LayoutContext ctx, float x, float y, float width, float height)
        => base.Draw(ctx, x + left, y + top, width - left - right, height - top - bottom);

    /// <summary>
    /// Each part of a split keeps the whole padding.
    /// </summary>
    public override (Element? Fit, Element? Remainder) Split(LayoutContext ctx, float width, float available)
    {
        if (Child is null) return base.Split(ctx, width, available);
        var (fit, rest) = Child.Split(ctx, width - left - right, available - top - bottom);
        if (fit is null || rest is null) return fit is null ? (null, this) : (this, null);
        return (new PaddingElement(left, top, right, bottom) { Child = fit }, new PaddingElement(left, top, right, bottom) { Child = rest });
    }
}

internal sealed class BackgroundElement(string color) : Slot
{
    /// <summary>
    /// A background here never splits and moves to the next page whole, while in QuestPDF a
    /// background follows its content across pages.
    /// </summary>
    public override (Element? Fit, Element? Remainder) Split(LayoutContext ctx, float width, float available)
        => SplitWhole(ctx, width, available);

    public override void Draw(LayoutContext ctx, float x, float y, float width, float height)
    {
        ctx.Graphics.DrawRectangle(new XSolidBrush(ToColor(color)), x, y, width, height);
        base.Draw(ctx, x, y, width, height);
    }
}

internal sealed class BorderElement(float top) : Slot
{
    public string Color { get; set; } = "#000000";

    /// <summary>
    /// A border here never splits either, unlike QuestPDF, where a border pages along with its
    /// content.
    /// </summary>
    public override (Element? Fit, Element? Remainder) Split(LayoutContext ctx, float width, float available)
        => SplitWhole(ctx, width, available);

    public override void Draw(LayoutContext ctx, float x, float y, float width, float height)
    {
        ctx.Graphics.DrawLine(new XPen(ToColor(Color), top), x, y + top / 2, x + width, y + top / 2);
        base.Draw(ctx, x, y, width, height);
    }
}

/// <summary>
/// Places the child at the right edge, at the width it needs.
/// </summary>
internal sealed class AlignRightElement : Slot
{
    public override float Measure(LayoutContext ctx, float width) => base.Measure(ctx, NaturalWidth(ctx, width));
    public override float NaturalWidth(LayoutContext ctx, float width) => Math.Min(width, base.NaturalWidth(ctx, width));

    public override (Element? Fit, Element? Remainder) Split(LayoutContext ctx, float width, float available)
        => SplitWhole(ctx, width, available);

    public override void Draw(LayoutContext ctx, float x, float y, float width, float height)
    {
        var natural = NaturalWidth(ctx, width);
        base.Draw(ctx, x + width - natural, y, natural, height);
    }
}

internal sealed class LineElement(float thickness) : Element
{
    public string Color { get; set; } = "#000000";

    public override float Measure(LayoutContext ctx, float width) => thickness;

    public override void Draw(LayoutContext ctx, float x, float y, float width, float height)
        => ctx.Graphics.DrawLine(new XPen(ToColor(Color), thickness), x, y + thickness / 2, x + width, y + thickness / 2);
}

internal sealed class ColumnElement(List<Element> items) : Element
{
    public List<Element> Items { get; } = items;

    public override float Measure(LayoutContext ctx, float width) => Items.Sum(i => i.Measure(ctx, width));
    public override float NaturalWidth(LayoutContext ctx, float width) => Items.Count == 0 ? 0 : Items.Max(i => i.NaturalWidth(ctx, width));

    public override void Draw(LayoutContext ctx, float x, float y, float width, float height)
    {
        foreach (var item in Items)
        {
            var h = item.Measure(ctx, width);
            item.Draw(ctx, x, y, width, h);
            y += h;
        }
    }

    /// <summary>
    /// Whole items go first; the first item that does not fit is split itself.
    /// </summary>
    public override (Element? Fit, Element? Remainder) Split(LayoutContext ctx, float width, float available)
    {
        var fit = new List<Element>();
        float used = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            var h = Items[i].Measure(ctx, width);
            if (used + h <= available + 0.01f)
            {
                fit.Add(Items[i]);
                used += h;
                continue;
            }

            var (part, rest) = Items[i].Split(ctx, width, available - used);
            if (part is not null) fit.Add(part);
            if (fit.Count == 0) return (null, this);
            var remaining = Items.Skip(i + 1).ToList();
            if (rest is not null) remaining.Insert(0, rest);
            return (new ColumnElement(fit), new ColumnElement(remaining));
        }
        return (this, null);
    }
}

/// <summary>
/// Items side by side: constant items take their size, relative items share what is left.
/// </summary>
internal sealed class RowElement(List<(bool Constant, float Size, Element Item)> items) : Element
{
    public List<(bool Constant, float Size, Element Item)> Items { get; } = items;

    private float[] Widths(float width)
    {
        var left = Math.Max(0, width - Items.Where(i => i.Constant).Sum(i => i.Size));
        var relative = Items.Where(i => !i.Constant).Sum(i => i.Size);
        return Items.Select(i => i.Constant ? i.Size : relative == 0 ? 0 : left * i.Size / relative).ToArray();
    }

    public override float Measure(LayoutContext ctx, float width)
    {
        var widths = Widths(width);
        return Items.Count == 0 ? 0 : Items.Select((i, n) => i.Item.Measure(ctx, widths[n])).Max();
    }

    public override void Draw(LayoutContext ctx, float x, float y, float width, float height)
    {
        var widths = Widths(width);
        for (var n = 0; n < Items.Count; n++)
        {
            Items[n].Item.Draw(ctx, x, y, widths[n], height);
            x += widths[n];
        }
    }

    /// <summary>
    /// Every item is split at the same height, so the rest of each continues on the next page.
    /// </summary>
    public override (Element? Fit, Element? Remainder) Split(LayoutContext ctx, float width, float available)
    {
        var widths = Widths(width);
        var parts = Items.Select((i, n) => i.Item.Split(ctx, widths[n], available)).ToList();
        if (parts.All(p => p.Remainder is null)) return (this, null);
        if (parts.All(p => p.Fit is null)) return (null, this);
        return (new RowElement(Items.Select((i, n) => (i.Constant, i.Size, parts[n].Fit ?? new Slot())).ToList()),
                new RowElement(Items.Select((i, n) => (i.Constant, i.Size, parts[n].Remainder ?? new Slot())).ToList()));
    }
}

/// <summary>
/// Cells fill the relative columns left to right, row after row; a page break falls between rows.
/// </summary>
internal sealed class TableElement : Element
{
    public List<float> Columns { get; } = new();
    public List<Element> Cells { get; init; } = new();

    private List<List<Element>> Rows() => Cells.Chunk(Math.Max(1, Columns.Count)).Select(r => r.ToList()).ToList();

    private float[] Widths(float width) => Columns.Select(c => width * c / Columns.Sum()).ToArray();

    private float RowHeight(LayoutContext ctx, List<Element> row, float[] widths)
        => row.Select((c, n) => c.Measure(ctx, widths[n])).DefaultIfEmpty(0).Max();

    public override float Measure(LayoutContext ctx, float width)
    {
        var widths = Widths(width);
        return Rows().Sum(r => RowHeight(ctx, r, widths));
    }

    public override void Draw(LayoutContext ctx, float x, float y, float width, float height)
    {
        var widths = Widths(width);
        foreach (var row in Rows())
        {
            var h = RowHeight(ctx, row, widths);
            var cx = x;
            for (var n = 0; n < row.Count; n++)
            {
                row[n].Draw(ctx, cx, y, widths[n], h);
                cx += widths[n];
            }
            y += h;
        }
    }

    public override (Element? Fit, Element? Remainder) Split(LayoutContext ctx, float width, float available)
    {
        var widths = Widths(width);
        var rows = Rows();
        float used = 0;
        var count = 0;
        while (count < rows.Count && used + RowHeight(ctx, rows[count], widths) <= available + 0.01f)
            used += RowHeight(ctx, rows[count++], widths);
        if (count == rows.Count) return (this, null);
        if (count == 0) return (null, this);
        var fit = new TableElement { Cells = rows.Take(count).SelectMany(r => r).ToList() };
        var rest = new TableElement { Cells = rows.Skip(count).SelectMany(r => r).ToList() };
        fit.Columns.AddRange(Columns);
        rest.Columns.AddRange(Columns);
        return (fit, rest);
    }
}

internal sealed class TextSpan
{
    public string Text { get; init; } = "";
    /// <summary>
    /// Text worked out when the page is drawn, such as the page number.
    /// </summary>
    public Func<LayoutContext, string>? Dynamic { get; init; }
    public float? Size { get; set; }
    /// <summary>
    /// Only bold is carried; QuestPDF's text style also offers italic and other weights, which
    /// spans here cannot express.
    /// </summary>
    public bool Bold { get; set; }
    public string Color { get; set; } = "#000000";
}

/// <summary>
/// Spans of text wrapped at spaces onto as many lines as the width needs.
/// </summary>
internal sealed class TextElement : Element
{
    /// <summary>
    /// Every span is set in this one family; QuestPDF takes the family from the text style, which
    /// TextSpan here does not carry.
    /// </summary>
    private const string FontFamily = "DejaVu Sans";

    public List<TextSpan> Spans { get; } = new();

    private record Word(string Text, XFont Font, string Color, double Width, double SpaceWidth);

    private List<List<Word>> Lines(LayoutContext ctx, float width)
    {
        var lines = new List<List<Word>> { new() };
        double x = 0;
        foreach (var span in Spans)
        {
            var font = new XFont(FontFamily, span.Size ?? ctx.DefaultSize, span.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            var text = span.Dynamic?.Invoke(ctx) ?? span.Text;
            var space = ctx.Graphics.MeasureString(" ", font).Width;
            var pieces = text.Split(' ');
            for (var i = 0; i < pieces.Length; i++)
            {
                var w = ctx.Graphics.MeasureString(pieces[i], font).Width;
                if (x + w > width && lines[^1].Count > 0)
                {
                    lines.Add(new());
                    x = 0;
                }
                var trailing = i < pieces.Length - 1 ? space : 0;
                lines[^1].Add(new Word(pieces[i], font, span.Color, w, trailing));
                x += w + trailing;
            }
        }
        return lines;
    }

    private static double LineHeight(List<Word> line, LayoutContext ctx)
        => (line.Count == 0 ? ctx.DefaultSize : line.Max(w => w.Font.Size)) * 1.25;

    public override float Measure(LayoutContext ctx, float width) => (float)Lines(ctx, width).Sum(l => LineHeight(l, ctx));

    public override float NaturalWidth(LayoutContext ctx, float width)
        => (float)Math.Min(width, Lines(ctx, width).Max(l => l.Sum(w => w.Width + w.SpaceWidth)) + 0.5);

    public override void Draw(LayoutContext ctx, float x, float y, float width, float height)
    {
        double top = y;
        foreach (var line in Lines(ctx, width))
        {
            var lineHeight = LineHeight(line, ctx);
            var baseline = top + lineHeight * 0.78;
            double cx = x;
            foreach (var word in line)
            {
                ctx.Graphics.DrawString(word.Text, word.Font, new XSolidBrush(ToColor(word.Color)), cx, baseline, XStringFormats.BaseLineLeft);
                cx += word.Width + word.SpaceWidth;
            }
            top += lineHeight;
        }
    }
}

/// <summary>
/// Serves DejaVu Sans, regular and bold, from Debian's font folder.
/// </summary>
internal sealed class DejaVuFontResolver : IFontResolver
{
    private const string FontFolder = "/usr/share/fonts/truetype/dejavu";
    private static readonly object Gate = new();

    public static void Install()
    {
        lock (Gate)
        {
            if (GlobalFontSettings.FontResolver is null)
                GlobalFontSettings.FontResolver = new DejaVuFontResolver();
        }
    }

    public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
        => new(isBold ? "DejaVuSans-Bold" : "DejaVuSans");

    public byte[]? GetFont(string faceName) => File.ReadAllBytes(Path.Combine(FontFolder, faceName + ".ttf"));
}
