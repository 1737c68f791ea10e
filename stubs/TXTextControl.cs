// Stand-in for TX Text Control, the commercial word-processing control, which can't be had here.
// It holds only the members that PowerPointWriter calls, and reads Word .docx documents through
// DocumentFormat.OpenXml. Positions count a paragraph break as one character ("\r\n" in Text,
// which leaves out the last paragraph's break) and a picture as one character.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using WP = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace TXTextControl
{
	public enum BinaryStreamType { MSWord }
	public enum StringStreamType { PlainText }
	public enum StreamType { XMLFormat }
	public enum ViewMode { PrintLayout }
	public enum ImageSaveMode { WithAbsoluteFileName }
	public enum FontUnderlineStyle { None, Single }
	public enum HorizontalAlignment { Left, Right, Center, Justify }
	public enum ListType { NoList, Bulleted, Numbered }

	/// <summary>
	/// One character of the document with its own formatting and its paragraph's.
	/// </summary>
	internal class Character
	{
		public char Value;
		public string FontName;
		public int FontSize;
		public bool Bold, Italic;
		public FontUnderlineStyle Underline;
		public Color ForeColor, TextBackColor;
		public string Style;
		public HorizontalAlignment Alignment;
		public int LeftIndent;
		public ListType List;
		public int Page;

		/// <summary>
		/// The characters as text, each paragraph break as "\r\n".
		/// </summary>
		public static string PlainText(IEnumerable<Character> aCharacters)
		{
			return string.Concat(aCharacters.Select(c => c.Value == '\n' ? "\r\n" : c.Value.ToString()));
		}

		public Character With(char aValue, int aPage)
		{
			Character copy = (Character)MemberwiseClone();
			copy.Value = aValue;
			copy.Page = aPage;
			return copy;
		}
	}

	public class TextControl : Control
	{
		private readonly List<Character> myCharacters = new List<Character>();
		private string myText = string.Empty;
		private string myXml = string.Empty;
		private InputPosition myInputPosition;
		private int myPage;
		private MainDocumentPart myMainPart;
		private W.Styles myStyles;

		internal int SelectionStart, SelectionLength;

		public TextControl()
		{
			Tables = new TableCollection(this);
			Images = new ImageCollection();
		}

		public ViewMode ViewMode { get; set; }
		public bool HideSelection { get; set; }
		public TableCollection Tables { get; }
		public ImageCollection Images { get; }
		public override string Text => myText;
		public Selection Selection => new Selection(myCharacters, SelectionStart, SelectionLength);

		public InputPosition InputPosition
		{
			get { return myInputPosition; }
			set
			{
				value.Page = myCharacters[Math.Max(0, Math.Min(value.TextPosition, myCharacters.Count) - 1)].Page;
				myInputPosition = value;
			}
		}

		public void Clear()
		{
			myCharacters.Clear();
			Tables.Clear();
			Images.Clear();
			myText = myXml = string.Empty;
			Select(0, 0);
		}

		public void Select(int start, int length)
		{
			SelectionStart = Math.Min(Math.Max(start, 0), myCharacters.Count);
			SelectionLength = Math.Max(0, Math.Min(length, myCharacters.Count - SelectionStart));
		}

		/// <summary>
		/// The bytes are always parsed as a .docx package, whatever the type argument. In TX Text
		/// Control, the MSWord type loads the binary Word .doc format.
		/// </summary>
		public void Load(byte[] data, BinaryStreamType type)
		{
			Clear();
			using (WordprocessingDocument document = WordprocessingDocument.Open(new MemoryStream(data), false))
			{
				myMainPart = document.MainDocumentPart;
				myStyles = myMainPart.StyleDefinitionsPart?.Styles;
				myPage = 1;
				foreach (OpenXmlElement block in myMainPart.Document.Body.Elements())
				{
					if (block is W.Paragraph paragraph)
					{
						ReadParagraph(paragraph);
					}
					else if (block is W.Table table)
					{
						ReadTable(table);
					}
				}
				myXml = myMainPart.Document.OuterXml;
			}
			// The last paragraph's break is not part of the text.
			myText = Character.PlainText(myCharacters.Take(myCharacters.Count - 1));
		}

		public void Save(out string text, StringStreamType type)
		{
			text = myText;
		}

		/// <summary>
		/// Writes the document as XML, and each picture exported with filter 1 as a BMP file into
		/// the folder beside it named after the file with "_Images" for its extension.
		/// </summary>
		public void Save(string path, StreamType type)
		{
			// The file holds the XML of the Word document part itself. TX Text Control's XMLFormat
			// instead writes the document in its own XML format.
			File.WriteAllText(path, myXml);
			string folder = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_Images");
			Directory.CreateDirectory(folder);
			foreach (Image image in Images.Where(i => i.ExportFilterIndex == 1))
			{
				using (Bitmap bitmap = new Bitmap(new MemoryStream(image.Data)))
				{
					bitmap.Save(Path.Combine(folder, Path.GetFileNameWithoutExtension(image.ExportFileName) + ".bmp"), ImageFormat.Bmp);
				}
			}
		}

		private void ReadTable(W.Table aTable)
		{
			Table table = new Table(this) { Start = myCharacters.Count };
			foreach (W.TableRow row in aTable.Elements<W.TableRow>())
			{
				List<TableCell> cells = new List<TableCell>();
				foreach (W.TableCell cell in row.Elements<W.TableCell>())
				{
					int start = myCharacters.Count;
					foreach (W.Paragraph paragraph in cell.Elements<W.Paragraph>())
					{
						ReadParagraph(paragraph);
					}
					cells.Add(new TableCell { Start = start + 1, Length = myCharacters.Count - start - 1 });
				}
				table.Rows.Add(cells);
			}
			table.Length = myCharacters.Count - table.Start;
			Tables.Add(table);
		}

		private void ReadParagraph(W.Paragraph aParagraph)
		{
			string styleId = aParagraph.ParagraphProperties?.ParagraphStyleId?.Val?.Value
				?? myStyles?.Elements<W.Style>().FirstOrDefault(s => s.Type?.Value == W.StyleValues.Paragraph && s.Default?.Value == true)?.StyleId?.Value;
			List<W.Style> styles = StyleChain(styleId).ToList();
			List<OpenXmlElement> paragraphChain = new List<OpenXmlElement> { aParagraph.ParagraphProperties };
			paragraphChain.AddRange(styles.Select(s => s.StyleParagraphProperties));
			List<OpenXmlElement> runChain = styles.Select(s => (OpenXmlElement)s.StyleRunProperties).ToList();
			runChain.Add(myStyles?.DocDefaults?.RunPropertiesDefault?.RunPropertiesBaseStyle);

			Character paragraph = new Character
			{
				Style = styles.FirstOrDefault()?.StyleName?.Val?.Value ?? styleId ?? string.Empty,
				Alignment = GetAlignment(Find<W.Justification>(paragraphChain)?.Val?.Value),
				LeftIndent = int.Parse(Find<W.Indentation>(paragraphChain, i => i.Left != null)?.Left?.Value ?? "0"),
				List = GetListType(Find<W.NumberingProperties>(paragraphChain)),
			};

			foreach (W.Run run in aParagraph.Descendants<W.Run>().Where(r => r.Ancestors<W.Paragraph>().First() == aParagraph))
			{
				Character format = Format(paragraph, new[] { run.RunProperties }.Concat(runChain).ToList());
				foreach (OpenXmlElement element in run.ChildElements)
				{
					if (element is W.Text text)
					{
						myCharacters.AddRange(text.Text.Select(c => format.With(c, myPage)));
					}
					else if (element is W.TabChar)
					{
						myCharacters.Add(format.With('\t', myPage));
					}
					else if (element is W.Break pageBreak && pageBreak.Type?.Value == W.BreakValues.Page)
					{
						// Only explicit page breaks advance the page count. TX Text Control also
						// starts a new page wherever text fills a page in its layout.
						myPage++;
					}
					else if (element is W.Drawing drawing)
					{
						ReadPicture(drawing);
						myCharacters.Add(format.With('\uFFFC', myPage));
					}
				}
			}
			myCharacters.Add(Format(paragraph, runChain).With('\n', myPage));
		}

		private void ReadPicture(W.Drawing aDrawing)
		{
			string id = aDrawing.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().First().Embed.Value;
			WP.Extent extent = aDrawing.Descendants<WP.Extent>().First();
			OpenXmlPart part = myMainPart.GetPartById(id);
			MemoryStream data = new MemoryStream();
			using (Stream stream = part.GetStream())
			{
				stream.CopyTo(data);
			}
			Images.Add(new Image
			{
				TextPosition = myCharacters.Count + 1,
				Size = new Size((int)(extent.Cx.Value / 635), (int)(extent.Cy.Value / 635)),
				ExportFileName = Path.GetFileName(part.Uri.OriginalString),
				Data = data.ToArray(),
			});
		}

		/// <summary>
		/// A run's formatting is its own, else its paragraph style's, else the document's
		/// defaults, else the control's font.
		/// </summary>
		private Character Format(Character aParagraph, List<OpenXmlElement> aRunChain)
		{
			Character format = aParagraph.With(' ', myPage);
			format.FontName = Find<W.RunFonts>(aRunChain, f => f.Ascii != null)?.Ascii.Value ?? Font.Name;
			W.FontSize size = Find<W.FontSize>(aRunChain);
			format.FontSize = size != null ? int.Parse(size.Val.Value) * 10 : (int)(Font.SizeInPoints * 20);
			format.Bold = IsOn(Find<W.Bold>(aRunChain));
			format.Italic = IsOn(Find<W.Italic>(aRunChain));
			W.Underline underline = Find<W.Underline>(aRunChain);
			format.Underline = underline == null || underline.Val?.Value == W.UnderlineValues.None ? FontUnderlineStyle.None : FontUnderlineStyle.Single;
			string color = Find<W.Color>(aRunChain)?.Val?.Value;
			format.ForeColor = color == null || color == "auto" ? Color.Black : ColorTranslator.FromHtml("#" + color);
			W.Highlight highlight = Find<W.Highlight>(aRunChain);
			format.TextBackColor = highlight == null ? Color.White : Color.FromName(highlight.Val.InnerText);
			return format;
		}

		private static bool IsOn(W.OnOffType aValue)
		{
			return aValue != null && (aValue.Val == null || aValue.Val.Value);
		}

		private static T Find<T>(IEnumerable<OpenXmlElement> aChain, Func<T, bool> aCondition = null) where T : OpenXmlElement
		{
			return aChain.Where(e => e != null).SelectMany(e => e.Elements<T>()).FirstOrDefault(aCondition ?? (e => true));
		}

		private IEnumerable<W.Style> StyleChain(string aStyleId)
		{
			W.Style style = myStyles?.Elements<W.Style>().FirstOrDefault(s => s.StyleId == aStyleId);
			if (style != null)
			{
				yield return style;
				foreach (W.Style basedOn in StyleChain(style.BasedOn?.Val?.Value))
				{
					yield return basedOn;
				}
			}
		}

		private static HorizontalAlignment GetAlignment(W.JustificationValues? aValue)
		{
			if (aValue == W.JustificationValues.Center)
			{
				return HorizontalAlignment.Center;
			}
			if (aValue == W.JustificationValues.Right || aValue == W.JustificationValues.End)
			{
				return HorizontalAlignment.Right;
			}
			return aValue == W.JustificationValues.Both ? HorizontalAlignment.Justify : HorizontalAlignment.Left;
		}

		private ListType GetListType(W.NumberingProperties aNumbering)
		{
			W.Numbering numbering = myMainPart.NumberingDefinitionsPart?.Numbering;
			int? id = aNumbering?.NumberingId?.Val?.Value;
			W.NumberingInstance instance = numbering?.Elements<W.NumberingInstance>().FirstOrDefault(n => n.NumberID.Value == id);
			if (instance == null)
			{
				return ListType.NoList;
			}
			int level = aNumbering.NumberingLevelReference?.Val?.Value ?? 0;
			W.Level format = numbering.Elements<W.AbstractNum>()
				.First(a => a.AbstractNumberId.Value == instance.AbstractNumId.Val.Value)
				.Elements<W.Level>().FirstOrDefault(l => l.LevelIndex.Value == level);
			return format?.NumberingFormat?.Val?.Value == W.NumberFormatValues.Bullet ? ListType.Bulleted : ListType.Numbered;
		}
	}

	public class Selection
	{
		public enum Attribute { Font, FontSize, ForeColor, TextBackColor, FormattingStyle }

		private readonly List<Character> mySelected;
		private readonly Character myFirst;
		// An empty selection is formatted as the character at its position.
		private readonly List<Character> myFormatted;

		internal Selection(List<Character> aCharacters, int aStart, int aLength)
		{
			mySelected = aCharacters.GetRange(aStart, aLength);
			myFirst = aCharacters[Math.Min(aStart, aCharacters.Count - 1)];
			myFormatted = aLength > 0 ? mySelected : new List<Character> { myFirst };
			ListFormat = new ListFormat { Type = myFirst.List };
		}

		public string Text => Character.PlainText(mySelected);
		public int Length => mySelected.Count;
		public string FontName => myFirst.FontName;
		public int FontSize => myFirst.FontSize;
		public bool Bold => myFirst.Bold;
		public bool Italic => myFirst.Italic;
		public FontUnderlineStyle Underline => myFirst.Underline;
		public Color TextBackColor => myFirst.TextBackColor;
		public string FormattingStyle => myFirst.Style;
		public ListFormat ListFormat { get; }
		public ParagraphFormat ParagraphFormat => new ParagraphFormat { Alignment = myFirst.Alignment, LeftIndent = myFirst.LeftIndent };

		public Color ForeColor
		{
			get { return myFirst.ForeColor; }
			set { myFormatted.ForEach(c => c.ForeColor = value); }
		}

		public bool IsCommonValueSelected(Attribute anAttribute)
		{
			Func<Character, object> value =
				anAttribute == Attribute.Font ? c => c.FontName :
				anAttribute == Attribute.FontSize ? c => c.FontSize :
				anAttribute == Attribute.ForeColor ? c => c.ForeColor.ToArgb() :
				anAttribute == Attribute.TextBackColor ? c => c.TextBackColor.ToArgb() :
				(Func<Character, object>)(c => c.Style);
			return myFormatted.Select(value).Distinct().Count() == 1;
		}

		public bool IsCommonValueSelected(ParagraphFormat.Attribute anAttribute)
		{
			return myFormatted.Select(c => c.Alignment).Distinct().Count() == 1;
		}
	}

	public class ParagraphFormat
	{
		public enum Attribute { Alignment }

		public HorizontalAlignment Alignment { get; set; }
		public int LeftIndent { get; set; }
	}

	public class ListFormat
	{
		public ListType Type { get; set; }
		public bool RestartNumbering { get; set; }
	}

	public class InputPosition
	{
		public InputPosition(int textPosition)
		{
			TextPosition = textPosition;
		}

		public int TextPosition { get; }
		public int Page { get; internal set; }
	}

	public class TableCollection : List<Table>
	{
		private readonly TextControl myControl;

		internal TableCollection(TextControl aControl)
		{
			myControl = aControl;
		}

		/// <summary>
		/// The table that holds the selection's start, else null.
		/// </summary>
		public Table GetItem()
		{
			return this.FirstOrDefault(t => t.Start <= myControl.SelectionStart && myControl.SelectionStart < t.Start + t.Length);
		}
	}

	public class Table
	{
		private readonly TextControl myControl;

		internal Table(TextControl aControl)
		{
			myControl = aControl;
		}

		internal int Start, Length;
		public TableCellCollection Cells { get; } = new TableCellCollection();
		public List<List<TableCell>> Rows => Cells.Rows;
		public List<TableCell> Columns => Cells.Rows[0];

		public void Select()
		{
			myControl.Select(Start, Length);
		}
	}

	public class TableCellCollection
	{
		internal readonly List<List<TableCell>> Rows = new List<List<TableCell>>();

		public TableCell GetItem(int row, int column)
		{
			return Rows[row - 1][column - 1];
		}
	}

	public class TableCell
	{
		/// <summary>1-based position of the cell's first character.</summary>
		public int Start { get; internal set; }
		/// <summary>The cell's characters without its closing paragraph break.</summary>
		public int Length { get; internal set; }
	}

	public class ImageCollection : List<Image>
	{
	}

	public class Image
	{
		internal byte[] Data;
		/// <summary>1-based position of the picture's character.</summary>
		public int TextPosition { get; internal set; }
		/// <summary>Size in twips.</summary>
		public Size Size { get; internal set; }
		public string ExportFileName { get; set; }
		public ImageSaveMode SaveMode { get; set; }
		public int ExportFilterIndex { get; set; }
	}
}
