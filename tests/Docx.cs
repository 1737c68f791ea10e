/*
 * Builds in-memory .docx packages for the converter tests. Build creates the main part, adds the
 * style and numbering definitions and swaps each picture marker run for an embedded PNG drawing.
 * Only then does it attach the body elements made by Paragraph, Run and Table. Build returns the
 * package bytes once the document has been disposed.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace ZENMEREX.XSight.Converters.Tests
{
	/// <summary>
	/// Builds small Word documents with "heading 1" and "heading 2" styles, a bulleted list
	/// (numId 1) and a numbered list (numId 2).
	/// </summary>
	internal static class Docx
	{
		/// <summary>
		/// Marker text: any run whose whole text equals this is given a picture in place of its
		/// text by Build.
		/// </summary>
		public const string PICTURE = "picture";

		public static byte[] Build(params OpenXmlElement[] aBody)
		{
			// ToArray is called after the using block, because disposing the document is what
			// writes the package into the stream.
			MemoryStream stream = new MemoryStream();
			using (WordprocessingDocument document = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
			{
				MainDocumentPart main = document.AddMainDocumentPart();
				// FontSize is in half-points, so "24" makes Arial 12 pt the default, with Normal
				// as the default paragraph style.
				main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles(
					new W.DocDefaults(new W.RunPropertiesDefault(new W.RunPropertiesBaseStyle(new W.RunFonts { Ascii = "Arial" }, new W.FontSize { Val = "24" }))),
					new W.Style(new W.StyleName { Val = "Normal" }) { Type = W.StyleValues.Paragraph, StyleId = "Normal", Default = true },
					Heading("1", "32"), Heading("2", "28"));
				// Abstract list 0 is bulleted and list 1 is decimal. Numbering instances 1 and 2
				// point at them, so numId 1 gives bullets and numId 2 gives numbers.
				main.AddNewPart<NumberingDefinitionsPart>().Numbering = new W.Numbering(
					List(0, W.NumberFormatValues.Bullet), List(1, W.NumberFormatValues.Decimal),
					new W.NumberingInstance(new W.AbstractNumId { Val = 0 }) { NumberID = 1 },
					new W.NumberingInstance(new W.AbstractNumId { Val = 1 }) { NumberID = 2 });
				// ToList takes a snapshot of the matching runs before the tree is changed. The run
				// properties stay and only the text child is swapped for the drawing.
				foreach (W.Run run in aBody.SelectMany(e => e.Descendants<W.Run>()).Where(r => r.InnerText == PICTURE).ToList())
				{
					run.ReplaceChild(Picture(main), run.GetFirstChild<W.Text>());
				}
				main.Document = new W.Document(new W.Body(aBody));
			}
			return stream.ToArray();
		}

		public static W.Paragraph Paragraph(string aStyle, params W.Run[] aRuns)
		{
			// aStyle is a style ID such as "Heading1", not the style name "heading 1" that the
			// converter is given.
			W.Paragraph paragraph = new W.Paragraph(new W.ParagraphProperties(new W.ParagraphStyleId { Val = aStyle }));
			paragraph.Append(aRuns);
			return paragraph;
		}

		public static W.Run Run(string aText, params OpenXmlElement[] aProperties)
		{
			// Preserve keeps leading and trailing spaces, so runs like "plain " and "   " keep
			// their whitespace in the XML.
			return new W.Run(new W.RunProperties(aProperties), new W.Text(aText) { Space = SpaceProcessingModeValues.Preserve });
		}

		public static W.Table Table(params string[][] aRows)
		{
			// The grid gets one 2000-twip column for each cell of the first row, so aRows must not
			// be empty.
			W.Table table = new W.Table(new W.TableProperties(), new W.TableGrid(aRows[0].Select(c => new W.GridColumn { Width = "2000" })));
			// Each cell string is split on '|' into separate Normal paragraphs, so "b|c" gives one
			// cell with the paragraphs "b" and "c".
			table.Append(aRows.Select(r => new W.TableRow(r.Select(c => new W.TableCell(c.Split('|').Select(p => Paragraph("Normal", Run(p))))))));
			return table;
		}

		private static W.Style Heading(string aLevel, string aSize)
		{
			// The name is "heading N" and the ID "HeadingN". The size is in half-points, so "32"
			// is 16 pt and "28" is 14 pt, both bold and based on Normal.
			return new W.Style(new W.StyleName { Val = "heading " + aLevel }, new W.BasedOn { Val = "Normal" },
				new W.StyleRunProperties(new W.Bold(), new W.FontSize { Val = aSize })) { Type = W.StyleValues.Paragraph, StyleId = "Heading" + aLevel };
		}

		private static W.AbstractNum List(int anId, W.NumberFormatValues aFormat)
		{
			// Only level 0 is defined, so these lists have a single indent level.
			return new W.AbstractNum(new W.Level(new W.NumberingFormat { Val = aFormat }) { LevelIndex = 0 }) { AbstractNumberId = anId };
		}

		/// <summary>
		/// A 4 × 2 cm red picture.
		/// </summary>
		private static W.Drawing Picture(MainDocumentPart aMain)
		{
			// The image part is added first so that GetIdOfPart can return its relationship ID for
			// the r:embed attribute.
			ImagePart part = aMain.AddImagePart(ImagePartType.Png);
			// The bitmap is 40 × 20 pixels filled with red. Its shown size comes from the drawing
			// extents, not from the pixel count.
			using (Bitmap bitmap = new Bitmap(40, 20))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Stream stream = part.GetStream())
			{
				graphics.Clear(Color.Red);
				bitmap.Save(stream, ImageFormat.Png);
			}
			// The extents are 1440000 × 720000 EMU, which at 360000 EMU per centimetre is 4 × 2
			// cm, and {0} becomes the image part's relationship ID.
			return new W.Drawing(string.Format(
				"<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" +
				"<wp:inline><wp:extent cx=\"1440000\" cy=\"720000\"/><wp:docPr id=\"1\" name=\"Picture 1\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
				"<pic:pic><pic:nvPicPr><pic:cNvPr id=\"1\" name=\"red.png\"/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill><a:blip r:embed=\"{0}\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
				"<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"1440000\" cy=\"720000\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>",
				aMain.GetIdOfPart(part)));
		}
	}
}
