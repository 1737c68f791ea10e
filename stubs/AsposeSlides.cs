// Stand-in for Aspose.Slides, the commercial presentation library, which can't be had here.
// It holds only the members that PowerPointWriter and PortionCollection call: it reads the
// template and writes the presentation as a PowerPoint .pptx through DocumentFormat.OpenXml.
// Positions and sizes are twips (1 twip = 635 EMU); Portion.FontHeight is points.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
	public enum PlaceholderType { Title, CenteredTitle, Body, Subtitle }
	public enum ZOrderCmd { SendBackward }
	public enum BulletType { Symbol, Numbered }
	public enum TextAlignment { Left, Centered, Right, Justified }
	public enum FontCharSet { Default }
	public enum FontFamily { Auto }

	/// <summary>
	/// The licence check: no licence is valid for this stand-in, so it always refuses.
	/// </summary>
	public class License
	{
		public void SetLicense(Stream aStream)
		{
			throw new InvalidOperationException("No licence can be applied to the Aspose.Slides stand-in.");
		}
	}

	/// <summary>
	/// A list whose Add returns the index of the added item.
	/// </summary>
	public class IndexedCollection<T> : List<T>
	{
		public new int Add(T anItem)
		{
			base.Add(anItem);
			return Count - 1;
		}
	}

	public class Presentation
	{
		private const int EMU_PER_TWIP = 635;
		private readonly byte[] myTemplate;
		private readonly List<P.Shape> myMasterPlaceholders;

		public Presentation(Stream aStream)
		{
			MemoryStream template = new MemoryStream();
			aStream.CopyTo(template);
			myTemplate = template.ToArray();
			using (PresentationDocument document = PresentationDocument.Open(new MemoryStream(myTemplate), false))
			{
				PresentationPart part = document.PresentationPart;
				SlideSize = new Size(part.Presentation.SlideSize.Cx / EMU_PER_TWIP, part.Presentation.SlideSize.Cy / EMU_PER_TWIP);
				SlideMasterPart master = part.SlideMasterParts.First();
				myMasterPlaceholders = Placeholders(master.SlideMaster.CommonSlideData.ShapeTree).ToList();
				A.FontScheme fonts = master.ThemePart.Theme.ThemeElements.FontScheme;
				Fonts.Add(new FontEntity { FontName = fonts.MajorFont.LatinFont.Typeface });
				Fonts.Add(new FontEntity { FontName = fonts.MinorFont.LatinFont.Typeface });
				foreach (P.SlideId id in part.Presentation.SlideIdList.Elements<P.SlideId>())
				{
					Slide slide = new Slide();
					// Only the placeholder shapes of each template slide are kept, with their
					// runs' plain text and a position taken from the shape or the master.
					// Aspose.Slides instead loads every shape of a slide together with its
					// formatting.
					foreach (P.Shape shape in Placeholders(((SlidePart)part.GetPartById(id.RelationshipId)).Slide.CommonSlideData.ShapeTree))
					{
						TextHolder holder = ReadPlaceholder(shape);
						holder.Paragraphs.AddRange(shape.TextBody.Elements<A.Paragraph>().Select(p => new Paragraph(p.Elements<A.Run>().Select(r => r.Text.Text))));
						slide.Shapes.Add(holder);
					}
					Slides.Add(slide);
				}
			}
		}

		public Size SlideSize { get; }
		public List<Slide> Slides { get; } = new List<Slide>();
		public IndexedCollection<FontEntity> Fonts { get; } = new IndexedCollection<FontEntity>();
		public IndexedCollection<Picture> Pictures { get; } = new IndexedCollection<Picture>();
		public string Title { get; set; }
		public string Author { get; set; }
		public string Company { get; set; }

		/// <summary>
		/// Adds a slide with the master's title and body placeholders, each holding one empty
		/// paragraph.
		/// </summary>
		public Slide AddBodySlide()
		{
			Slide slide = new Slide();
			foreach (P.Shape shape in myMasterPlaceholders)
			{
				TextHolder holder = ReadPlaceholder(shape);
				if (holder.PlaceholderType == PlaceholderType.Title || holder.PlaceholderType == PlaceholderType.Body)
				{
					holder.Paragraphs.Add(new Paragraph());
					slide.Shapes.Add(holder);
				}
			}
			Slides.Add(slide);
			return slide;
		}

		/// <summary>
		/// Writes a .pptx with the template's master, layouts and theme and one slide per Slide.
		/// </summary>
		public void Write(string aFileName)
		{
			File.WriteAllBytes(aFileName, myTemplate);
			using (PresentationDocument document = PresentationDocument.Open(aFileName, true))
			{
				PresentationPart part = document.PresentationPart;
				SlideLayoutPart layout = part.SlideMasterParts.First().SlideLayoutParts.First();
				P.SlideIdList slideIds = part.Presentation.SlideIdList;
				foreach (P.SlideId id in slideIds.Elements<P.SlideId>().ToList())
				{
					part.DeletePart(id.RelationshipId);
					id.Remove();
				}

				uint nextSlideId = 256;
				foreach (Slide slide in Slides)
				{
					SlidePart slidePart = part.AddNewPart<SlidePart>();
					slidePart.AddPart(layout);
					P.ShapeTree tree = new P.ShapeTree(
						new P.NonVisualGroupShapeProperties(new P.NonVisualDrawingProperties { Id = 1, Name = "" },
							new P.NonVisualGroupShapeDrawingProperties(), new P.ApplicationNonVisualDrawingProperties()),
						new P.GroupShapeProperties(new A.TransformGroup()));
					uint shapeId = 2;
					foreach (Shape shape in slide.Shapes)
					{
						tree.Append(shape.ToXml(this, slidePart, shapeId++));
					}
					slidePart.Slide = new P.Slide(new P.CommonSlideData(tree), new P.ColorMapOverride(new A.MasterColorMapping()));
					slideIds.Append(new P.SlideId { Id = nextSlideId++, RelationshipId = part.GetIdOfPart(slidePart) });
				}

				document.PackageProperties.Title = Title;
				document.PackageProperties.Creator = Author;
				document.ExtendedFilePropertiesPart.Properties.Company = new DocumentFormat.OpenXml.ExtendedProperties.Company(Company);
			}
		}

		private static PlaceholderType TypeOf(P.Shape aShape)
		{
			P.PlaceholderValues? type = aShape.Descendants<P.PlaceholderShape>().First().Type?.Value;
			return type == P.PlaceholderValues.Title ? PlaceholderType.Title
				: type == P.PlaceholderValues.CenteredTitle ? PlaceholderType.CenteredTitle
				: type == P.PlaceholderValues.SubTitle ? PlaceholderType.Subtitle : PlaceholderType.Body;
		}

		private static IEnumerable<P.Shape> Placeholders(P.ShapeTree aTree)
		{
			return aTree.Elements<P.Shape>().Where(s => s.Descendants<P.PlaceholderShape>().Any());
		}

		/// <summary>
		/// A placeholder placed by the shape's own transform, else by the master's placeholder of
		/// that type.
		/// </summary>
		private TextHolder ReadPlaceholder(P.Shape aShape)
		{
			TextHolder holder = new TextHolder(aShape.Descendants<P.PlaceholderShape>().First()) { PlaceholderType = TypeOf(aShape) };
			A.Transform2D transform = aShape.ShapeProperties?.Transform2D
				?? myMasterPlaceholders.FirstOrDefault(m => TypeOf(m) == holder.PlaceholderType)?.ShapeProperties?.Transform2D;
			if (transform != null)
			{
				holder.X = (int)(transform.Offset.X / EMU_PER_TWIP);
				holder.Y = (int)(transform.Offset.Y / EMU_PER_TWIP);
				holder.Width = (int)(transform.Extents.Cx / EMU_PER_TWIP);
				holder.Height = (int)(transform.Extents.Cy / EMU_PER_TWIP);
			}
			return holder;
		}
	}

	public class Slide
	{
		public ShapeCollection Shapes { get; } = new ShapeCollection();
		public List<Placeholder> Placeholders => Shapes.OfType<Placeholder>().ToList();
	}

	public class ShapeCollection : List<Shape>
	{
		public Table AddTable(int x, int y, int width, int height, int columns, int rows)
		{
			return Place(new Table(columns, rows), x, y, width, height);
		}

		public PictureFrame AddPictureFrame(int pictureId, int x, int y, int width, int height)
		{
			return Place(new PictureFrame { PictureId = pictureId }, x, y, width, height);
		}

		public Rectangle AddRectangle(int x, int y, int width, int height)
		{
			return Place(new Rectangle(), x, y, width, height);
		}

		private T Place<T>(T aShape, int x, int y, int width, int height) where T : Shape
		{
			aShape.X = x;
			aShape.Y = y;
			aShape.Width = width;
			aShape.Height = height;
			aShape.Owner = this;
			Add(aShape);
			return aShape;
		}
	}

	public abstract class Shape
	{
		internal ShapeCollection Owner;
		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public bool IsTextHolder => this is TextHolder;

		/// <summary>
		/// SendBackward moves the shape one step back among its slide's shapes.
		/// </summary>
		public void ZOrder(ZOrderCmd aCommand)
		{
			int index = Owner.IndexOf(this);
			if (index > 0)
			{
				Owner.RemoveAt(index);
				Owner.Insert(index - 1, this);
			}
		}

		internal abstract OpenXmlElement ToXml(Presentation aPresentation, SlidePart aSlidePart, uint anId);

		internal A.Transform2D Transform2D()
		{
			return new A.Transform2D(new A.Offset { X = X * 635L, Y = Y * 635L }, new A.Extents { Cx = Width * 635L, Cy = Height * 635L });
		}

		internal static P.NonVisualShapeProperties NonVisual(uint anId, string aName, params OpenXmlElement[] aPlaceholder)
		{
			return new P.NonVisualShapeProperties(new P.NonVisualDrawingProperties { Id = anId, Name = aName + " " + anId },
				new P.NonVisualShapeDrawingProperties(), new P.ApplicationNonVisualDrawingProperties(aPlaceholder));
		}

		internal static IEnumerable<OpenXmlElement> TextBody(Presentation aPresentation, List<Paragraph> aParagraphs, bool aWrap = true)
		{
			return new OpenXmlElement[] { new A.BodyProperties { Wrap = aWrap ? A.TextWrappingValues.Square : A.TextWrappingValues.None }, new A.ListStyle() }
				.Concat(aParagraphs.Count > 0 ? aParagraphs.Select(p => p.ToXml(aPresentation)) : new[] { new A.Paragraph() });
		}
	}

	public abstract class Placeholder : Shape
	{
		public PlaceholderType PlaceholderType { get; set; }
	}

	public class TextHolder : Placeholder
	{
		private readonly P.PlaceholderShape myPlaceholder;

		internal TextHolder(P.PlaceholderShape aPlaceholder)
		{
			myPlaceholder = aPlaceholder;
		}

		public List<Paragraph> Paragraphs { get; } = new List<Paragraph>();
		public string Text => string.Join("\r", Paragraphs.Select(p => string.Concat(p.Portions.Select(t => t.Text))));

		internal override OpenXmlElement ToXml(Presentation aPresentation, SlidePart aSlidePart, uint anId)
		{
			return new P.Shape(NonVisual(anId, PlaceholderType.ToString(), myPlaceholder.CloneNode(true)),
				new P.ShapeProperties(Transform2D()), new P.TextBody(TextBody(aPresentation, Paragraphs)));
		}
	}

	public class Paragraph
	{
		private static readonly A.TextAlignmentTypeValues[] Alignments =
			{ A.TextAlignmentTypeValues.Left, A.TextAlignmentTypeValues.Center, A.TextAlignmentTypeValues.Right, A.TextAlignmentTypeValues.Justified };

		public Paragraph()
		{
		}

		/// <summary>
		/// Copies the paragraph's format but not its portions.
		/// </summary>
		public Paragraph(Paragraph aParagraph)
		{
			HasBullet = aParagraph.HasBullet;
			BulletType = aParagraph.BulletType;
			Depth = aParagraph.Depth;
			BulletHeight = aParagraph.BulletHeight;
			Alignment = aParagraph.Alignment;
		}

		internal Paragraph(IEnumerable<string> aTexts)
		{
			Portions.AddRange(aTexts.Select(t => new Portion { Text = t }));
		}

		public short HasBullet { get; set; }
		public BulletType BulletType { get; set; }
		public short Depth { get; set; }
		/// <summary>Bullet size in percent of the text.</summary>
		public short BulletHeight { get; set; }
		public TextAlignment Alignment { get; set; }
		public List<Portion> Portions { get; } = new List<Portion>();

		internal A.Paragraph ToXml(Presentation aPresentation)
		{
			A.ParagraphProperties properties = new A.ParagraphProperties { Level = Depth, Alignment = Alignments[(int)Alignment] };
			if (HasBullet == 0)
			{
				properties.Append(new A.NoBullet());
			}
			else
			{
				if (BulletHeight > 0)
				{
					properties.Append(new A.BulletSizePercentage { Val = BulletHeight * 1000 });
				}
				properties.Append(BulletType == BulletType.Numbered
					? (OpenXmlElement)new A.AutoNumberedBullet { Type = A.TextAutoNumberSchemeValues.ArabicPeriod }
					: new A.CharacterBullet { Char = "•" });
			}
			A.Paragraph paragraph = new A.Paragraph(properties);
			paragraph.Append(Portions.Select(p => p.ToXml(aPresentation)));
			return paragraph;
		}
	}

	public class Portion
	{
		public string Text { get; set; } = string.Empty;
		public short FontIndex { get; set; }
		/// <summary>Font size in points.</summary>
		public short FontHeight { get; set; }
		public bool FontBold { get; set; }
		public bool FontItalic { get; set; }
		public bool FontUnderline { get; set; }
		public bool FontShadow { get; set; }
		public bool FontEmbossed { get; set; }
		public Color FontColor { get; set; } = Color.Black;

		internal A.Run ToXml(Presentation aPresentation)
		{
			A.RunProperties properties = new A.RunProperties(
				new A.SolidFill(new A.RgbColorModelHex { Val = (FontColor.ToArgb() & 0xFFFFFF).ToString("X6") }),
				new A.LatinFont { Typeface = aPresentation.Fonts[FontIndex].FontName })
			{
				Bold = FontBold,
				Italic = FontItalic,
				Underline = FontUnderline ? A.TextUnderlineValues.Single : A.TextUnderlineValues.None,
			};
			if (FontHeight > 0)
			{
				properties.FontSize = FontHeight * 100;
			}
			return new A.Run(properties, new A.Text(Text));
		}
	}

	public class FontEntity
	{
		internal FontEntity()
		{
		}

		public FontEntity(Presentation aPresentation, FontEntity aFont)
		{
			FontName = aFont.FontName;
			CharSet = aFont.CharSet;
			Family = aFont.Family;
		}

		public string FontName { get; set; }
		public FontCharSet CharSet { get; set; }
		public FontFamily Family { get; set; }
	}

	public class Picture
	{
		internal readonly byte[] Data;
		internal readonly string Extension;

		public Picture(Presentation aPresentation, string aFileName)
		{
			Data = File.ReadAllBytes(aFileName);
			Extension = Path.GetExtension(aFileName).TrimStart('.').ToLowerInvariant();
		}
	}

	public class PictureFrame : Shape
	{
		public int PictureId { get; set; }

		internal override OpenXmlElement ToXml(Presentation aPresentation, SlidePart aSlidePart, uint anId)
		{
			Picture picture = aPresentation.Pictures[PictureId];
			ImagePart image = aSlidePart.AddImagePart("image/" + picture.Extension);
			image.FeedData(new MemoryStream(picture.Data));
			return new P.Picture(
				new P.NonVisualPictureProperties(new P.NonVisualDrawingProperties { Id = anId, Name = "Picture " + anId },
					new P.NonVisualPictureDrawingProperties(), new P.ApplicationNonVisualDrawingProperties()),
				new P.BlipFill(new A.Blip { Embed = aSlidePart.GetIdOfPart(image) }, new A.Stretch(new A.FillRectangle())),
				new P.ShapeProperties(Transform2D(), new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }));
		}
	}

	public class Table : Shape
	{
		private readonly Cell[,] myCells;

		internal Table(int aColumns, int aRows)
		{
			myCells = new Cell[aColumns, aRows];
			for (int column = 0; column < aColumns; column++)
			{
				for (int row = 0; row < aRows; row++)
				{
					myCells[column, row] = new Cell();
				}
			}
		}

		public Cell GetCell(int column, int row)
		{
			return myCells[column, row];
		}

		/// <summary>
		/// The width is spread evenly over the columns and the height over the rows.
		/// </summary>
		internal override OpenXmlElement ToXml(Presentation aPresentation, SlidePart aSlidePart, uint anId)
		{
			int columns = myCells.GetLength(0), rows = myCells.GetLength(1);
			A.Table table = new A.Table(new A.TableProperties(),
				new A.TableGrid(Enumerable.Range(0, columns).Select(c => new A.GridColumn { Width = Width * 635L / columns })));
			for (int row = 0; row < rows; row++)
			{
				A.TableRow tableRow = new A.TableRow { Height = Height * 635L / rows };
				for (int column = 0; column < columns; column++)
				{
					tableRow.Append(new A.TableCell(new A.TextBody(TextBody(aPresentation, myCells[column, row].TextFrame.Paragraphs)), new A.TableCellProperties()));
				}
				table.Append(tableRow);
			}
			A.Transform2D transform = Transform2D();
			return new P.GraphicFrame(
				new P.NonVisualGraphicFrameProperties(new P.NonVisualDrawingProperties { Id = anId, Name = "Table " + anId },
					new P.NonVisualGraphicFrameDrawingProperties(), new P.ApplicationNonVisualDrawingProperties()),
				new P.Transform(transform.Offset.CloneNode(true), transform.Extents.CloneNode(true)),
				new A.Graphic(new A.GraphicData(table) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/table" }));
		}
	}

	public class Cell
	{
		/// <summary>A new cell's frame holds one empty paragraph.</summary>
		public TextFrame TextFrame { get; } = new TextFrame { Paragraphs = { new Paragraph() } };
	}

	public class TextFrame
	{
		public List<Paragraph> Paragraphs { get; } = new List<Paragraph>();
		public bool WrapText { get; set; }
	}

	public class LineFormat
	{
		public bool ShowLines { get; set; } = true;
	}

	public class Rectangle : Shape
	{
		public TextFrame TextFrame { get; private set; }
		public LineFormat LineFormat { get; } = new LineFormat();

		public void AddTextFrame(string aText)
		{
			TextFrame = new TextFrame { Paragraphs = { new Paragraph(new[] { aText }) } };
		}

		internal override OpenXmlElement ToXml(Presentation aPresentation, SlidePart aSlidePart, uint anId)
		{
			return new P.Shape(NonVisual(anId, "Rectangle"),
				new P.ShapeProperties(Transform2D(), new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle },
					new A.Outline(LineFormat.ShowLines ? (OpenXmlElement)new A.SolidFill(new A.RgbColorModelHex { Val = "000000" }) : new A.NoFill())),
				new P.TextBody(TextBody(aPresentation, TextFrame?.Paragraphs ?? new List<Paragraph>(), TextFrame?.WrapText ?? true)));
		}
	}
}
