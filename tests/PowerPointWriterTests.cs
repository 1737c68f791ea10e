/*
 * Checks PowerPointWriter end to end. Each test builds a Word document with the Docx helpers,
 * converts it, writes a .pptx and inspects the slides with the Open XML SDK. Placeholder splits
 * each slide into its single title shape and its single other placeholder shape, and Body keeps
 * only the non-empty paragraphs of that other shape. An optional callback can act on the writer
 * between Load and the conversion. Tests in this assembly run one at a time, not in parallel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Xunit;
using static ZENMEREX.XSight.Converters.Tests.Docx;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;
using W = DocumentFormat.OpenXml.Wordprocessing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZENMEREX.XSight.Converters.Tests
{
	public class PowerPointWriterTests
	{
		/// <summary>
		/// Converts the document as the example does and returns the slides of the written file.
		/// </summary>
		private static List<SlidePart> Convert(byte[] aDocument, Action<PowerPointWriter> aBeforeConversion = null)
		{
			PowerPointWriter writer = new PowerPointWriter();
			writer.Load(aDocument);
			// The hook runs after Load and before conversion, so it can read or change properties
			// of the loaded document.
			aBeforeConversion?.Invoke(writer);
			// "Report" becomes the package title, and the two style names match the "heading 1"
			// and "heading 2" names defined in Docx.
			writer.ConvertRtfToPpt("Report", "heading 1", "heading 2");
			// A Guid file name keeps each run's output apart in the temp folder.
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pptx");
			writer.Write(file);
			// The bytes are read into memory before the file is opened, so the file can be deleted
			// at once while the package stays readable.
			PresentationDocument presentation = PresentationDocument.Open(new MemoryStream(File.ReadAllBytes(file)), false);
			File.Delete(file);
			Assert.Equal("Report", presentation.PackageProperties.Title);
			Assert.Equal(Environment.UserName, presentation.PackageProperties.Creator);
			PresentationPart part = presentation.PresentationPart;
			// SlideIdList gives slides in presentation order, which the index-based asserts depend
			// on.
			return part.Presentation.SlideIdList.Elements<P.SlideId>().Select(id => (SlidePart)part.GetPartById(id.RelationshipId)).ToList();
		}

		private static P.Shape Placeholder(SlidePart aSlide, bool aTitle)
		{
			// A placeholder with no type counts as non-title. Single requires each slide to have
			// exactly one title shape and exactly one other placeholder shape.
			return aSlide.Slide.Descendants<P.Shape>().Single(s => (s.Descendants<P.PlaceholderShape>().Single().Type?.Value == P.PlaceholderValues.Title) == aTitle);
		}

		private static List<A.Paragraph> Body(SlidePart aSlide)
		{
			// Empty paragraphs are dropped, so asserts see only paragraphs that carry text.
			return Placeholder(aSlide, false).TextBody.Elements<A.Paragraph>().Where(p => p.InnerText.Length > 0).ToList();
		}

		[Fact]
		public void HeadingsBecomeSlidesAndTextBecomesBullets()
		{
			List<SlidePart> slides = Convert(Build(
				Paragraph("Heading1", Run("First")),
				Paragraph("Heading2", Run("Point")),
				Paragraph("Normal", Run("Detail")),
				Paragraph("Heading1", Run("Second")),
				Paragraph("Normal", Run("More"))));

			Assert.Equal(new[] { "First", "Second" }, slides.Select(s => Placeholder(s, true).InnerText));
			List<A.Paragraph> body = Body(slides[0]);
			// The heading 2 paragraph becomes a level-0 bullet and the following Normal text sits
			// at level 1.
			Assert.Equal(new[] { "Point", "Detail" }, body.Select(p => p.InnerText));
			Assert.Equal(new[] { 0, 1 }, body.Select(p => p.ParagraphProperties.Level.Value));
			Assert.NotNull(body[0].ParagraphProperties.GetFirstChild<A.CharacterBullet>());
			Assert.Equal("More", Body(slides[1]).Single().InnerText);
			// Checks that no slide's text contains "Remove".
			Assert.DoesNotContain(slides, s => s.Slide.InnerText.Contains("Remove"));
		}

		[Fact]
		public void RunsSplitWhereTheFormattingChanges()
		{
			List<SlidePart> slides = Convert(Build(
				Paragraph("Heading1", Run("Title")),
				Paragraph("Normal", Run("plain "), Run("more "), Run("bold", new W.Bold()), Run("red", new W.Color { Val = "FF0000" }),
					Run("big", new W.FontSize { Val = "40" }), Run("it", new W.Italic()), Run("under", new W.Underline { Val = W.UnderlineValues.Single }),
					Run("font", new W.RunFonts { Ascii = "Courier New" }))));

			List<A.Run> runs = Body(slides[0]).Single().Elements<A.Run>().ToList();
			Assert.Equal(new[] { "plain more ", "bold", "red", "big", "it", "under", "font" }, runs.Select(r => r.InnerText));
			// Bold is set on every run, false where the source has none, so Value can be read
			// without a null check.
			Assert.Equal(new[] { false, true, false, false, false, false, false }, runs.Select(r => r.RunProperties.Bold.Value));
			Assert.Equal("FF0000", runs[2].RunProperties.GetFirstChild<A.SolidFill>().RgbColorModelHex.Val.Value);
			// Half-points become hundredths of a point: the default 24 gives 1200 and the "big"
			// run's 40 gives 2000.
			Assert.Equal(new[] { 1200, 1200, 1200, 2000 }, runs.Take(4).Select(r => r.RunProperties.FontSize.Value));
			Assert.True(runs[4].RunProperties.Italic.Value);
			Assert.Equal(A.TextUnderlineValues.Single, runs[5].RunProperties.Underline.Value);
			// Skip(5) picks "under", which keeps the Arial default, and "font", which has Courier
			// New.
			Assert.Equal(new[] { "Arial", "Courier New" }, runs.Skip(5).Select(r => r.RunProperties.GetFirstChild<A.LatinFont>().Typeface.Value));
		}

		[Fact]
		public void ListsAndAlignmentFollowTheDocument()
		{
			W.Paragraph bulleted = Paragraph("Normal", Run("bullet"));
			bulleted.ParagraphProperties.Append(new W.NumberingProperties(new W.NumberingId { Val = 1 }));
			W.Paragraph numbered = Paragraph("Normal", Run("number"));
			numbered.ParagraphProperties.Append(new W.NumberingProperties(new W.NumberingId { Val = 2 }));
			W.Paragraph centred = Paragraph("Normal", Run("centre"));
			centred.ParagraphProperties.Append(new W.Justification { Val = W.JustificationValues.Center });

			List<A.ParagraphProperties> body = Body(Convert(Build(Paragraph("Heading1", Run("Title")), bulleted, numbered, centred, Paragraph("Normal", Run("plain"))))[0])
				.Select(p => p.ParagraphProperties).ToList();

			Assert.NotNull(body[0].GetFirstChild<A.CharacterBullet>());
			Assert.NotNull(body[1].GetFirstChild<A.AutoNumberedBullet>());
			Assert.Equal(A.TextAlignmentTypeValues.Center, body[2].Alignment.Value);
			// The plain paragraph has no numbering, so it gets an explicit NoBullet and left
			// alignment.
			Assert.NotNull(body[3].GetFirstChild<A.NoBullet>());
			Assert.Equal(A.TextAlignmentTypeValues.Left, body[3].Alignment.Value);
		}

		[Fact]
		public void WhitespaceOnlyParagraphAddsNothingAndTextBeforeATitleGoesOnTheFirstSlide()
		{
			List<SlidePart> slides = Convert(Build(
				Paragraph("Normal", Run("Intro")),
				Paragraph("Normal", Run("   ")),
				Paragraph("Heading1", Run("Title"))));

			// "   " would survive Body's filter if it had been written, so Single on slide 0 shows
			// the whitespace paragraph was dropped.
			Assert.Equal(2, slides.Count);
			Assert.Equal("Intro", Body(slides[0]).Single().InnerText);
			Assert.Empty(Body(slides[1]));
			Assert.Equal("Title", Placeholder(slides[1], true).InnerText);
		}

		[Fact]
		public void TableBecomesATableRightOfTheBody()
		{
			SlidePart slide = Convert(Build(
				Paragraph("Heading1", Run("Figures")),
				Paragraph("Normal", Run("Text")),
				Table(new[] { "a", "b|c" }, new[] { "d", " " }),
				Paragraph("Normal")))[0];

			A.Table table = slide.Slide.Descendants<A.Table>().Single();
			// The " " cell comes out as an empty paragraph, and "b|c" keeps its two paragraphs as
			// "b" and "c".
			Assert.Equal(new[] { "a", "b", "c", "d", "" }, table.Descendants<A.TableCell>().SelectMany(c => c.TextBody.Elements<A.Paragraph>()).Select(p => p.InnerText));
			long tableX = slide.Slide.Descendants<P.GraphicFrame>().Single().Transform.Offset.X;
			A.Transform2D body = Placeholder(slide, false).ShapeProperties.Transform2D;
			// The table frame starts at or to the right of the body placeholder's right edge,
			// which is offset plus width.
			Assert.True(tableX >= body.Offset.X.Value + body.Extents.Cx.Value);
			Assert.Equal("Text", Body(slide).Single().InnerText);
		}

		[Fact]
		public void PictureBecomesAPictureBehindTheText()
		{
			SlidePart slide = Convert(Build(
				Paragraph("Heading1", Run("Photo")),
				Paragraph("Normal", Run("See "), Run(PICTURE)),
				Paragraph("Normal", Run("after"))))[0];

			P.Picture picture = slide.Slide.Descendants<P.Picture>().Single();
			A.Extents size = picture.ShapeProperties.Transform2D.Extents;
			// Dividing both sides by 635 lets sizes that differ by less than 635 EMU still compare
			// equal to the 4 × 2 cm drawing.
			Assert.Equal(new[] { 1440000L / 635, 720000L / 635 }, new[] { size.Cx / 635, size.Cy / 635 });
			using (Bitmap image = new Bitmap(slide.GetPartById(picture.BlipFill.Blip.Embed).GetStream()))
			{
				// Reading a pixel back from the embedded image part checks that the red PNG itself
				// was carried over.
				Assert.Equal(Color.Red.ToArgb(), image.GetPixel(5, 5).ToArgb());
			}
			// The first two children of a shape tree are its group properties, so Skip(2) leaves
			// only drawn shapes. A picture placed before the last sp is drawn behind that text
			// shape.
			List<string> order = slide.Slide.CommonSlideData.ShapeTree.ChildElements.Select(e => e.LocalName).Skip(2).ToList();
			Assert.True(order.IndexOf("pic") < order.LastIndexOf("sp"));
			Assert.Equal(new[] { "See ", "after" }, Body(slide).Select(p => p.InnerText));
		}

		[Fact]
		public void PictureOnALaterPageMovesToTheNextSlide()
		{
			List<SlidePart> slides = Convert(Build(
				Paragraph("Heading1", Run("Before")),
				Paragraph("Normal", new W.Run(new W.Break { Type = W.BreakValues.Page }), Run(PICTURE))));

			Assert.Equal(2, slides.Count);
			Assert.Empty(slides[0].Slide.Descendants<P.Picture>());
			Assert.Single(slides[1].Slide.Descendants<P.Picture>());
		}

		[Fact]
		public void WriteWithoutAConversionWritesNoFile()
		{
			PowerPointWriter writer = new PowerPointWriter();
			writer.Load(Build(Paragraph("Heading1", Run("Title"))));
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pptx");
			// Write is called without ConvertRtfToPpt, and no file may appear.
			writer.Write(file);
			Assert.False(File.Exists(file));
		}

		[Fact]
		public void NoLicenceIsEmbeddedSoTheConstructorAppliesNone()
		{
			string[] resources = typeof(PowerPointWriter).Assembly.GetManifestResourceNames();
			// The assembly's only manifest resource is the template, and constructing a writer
			// must still succeed.
			Assert.Equal(new[] { "ZENMEREX.XSight.Converters.Template.ppt" }, resources);
			Assert.NotNull(new PowerPointWriter());
		}

		[Fact]
		public void ColoursAreReadAndSetOnTheSelection()
		{
			List<SlidePart> slides = Convert(Build(
				Paragraph("Heading1", Run("Title", new W.Color { Val = "FF0000" }, new W.Highlight { Val = W.HighlightColorValues.Yellow }))),
				writer =>
				{
					writer.BackgroundColor = Color.Green;
					Assert.Equal(Color.Green.ToArgb(), writer.BackgroundColor.ToArgb());
					// After Load, the selection reports the title run's red colour and yellow
					// highlight.
					Assert.Equal(Color.Red.ToArgb(), writer.SelectionForeColor.ToArgb());
					Assert.Equal(Color.Yellow.ToArgb(), writer.SelectionTextBackColor.ToArgb());
					writer.SelectionForeColor = Color.Blue;
					Assert.Equal(Color.Blue.ToArgb(), writer.SelectionForeColor.ToArgb());
				});

			A.Run first = Placeholder(slides[0], true).Descendants<A.Run>().First();
			// Blue, set on the selection before conversion, appears as 0000FF on the first title
			// run in place of the document's red.
			Assert.Equal("0000FF", first.RunProperties.GetFirstChild<A.SolidFill>().RgbColorModelHex.Val.Value);
		}
	}
}
