#region Imports
using System;
using System.Collections ;
using System.IO ;
using System.Reflection ;
using System.Drawing;
using System.Windows.Forms;

using TXTextControl ;

using Aspose.Slides ;
#endregion

namespace ZENMEREX.XSight.Converters
{
	/// <summary>
	/// PowerPointWriter is a utility class used to produce a PPT file
	/// </summary>
	public class PowerPointWriter
	{
		#region Constants
		#region File Constants

		private const string EMBEDDED_LICENSE_FILE = "ZENMEREX.XSight.Converters.Aspose.Powerpoint.lic";
		private const string EMBEDDED_PPT_TEMPLATE_FILE = "ZENMEREX.XSight.Converters.Template.ppt";

		#endregion
		#region Layout Constants
		private const string PARAGRAPH_BREAK = "\r\n";
		/// <summary>
		/// Top Margin in cm
		/// </summary>
		private const double TOP_MARGIN_CM = 2;

		/// <summary>
		/// Left margin in cm
		/// </summary>
		private const double LEFT_MARGIN_CM = 1;

		/// <summary>
		/// Bottom margin in cm
		/// </summary>
		private const double BOTTOM_MARGIN_CM = 2;

		/// <summary>
		/// Right margin in cm
		/// </summary>
		private const double RIGHT_MARGIN_CM = 1;
		private const string DUMMY_PLACEHOLDER_CONSTANT = "Remove";

		private const int NEXT_LINE = 600;
		private const int LINE_BREAK = 4;
		private const int TWIPS_PER_POINT = 20;
		private const int TWIPS_PER_CM	= 567;
		private const int TWIPS_PER_INCH = 1440;
		private const double TWIPS_PER_HUNDRETH_INCH = 14.4;

		private const int BULLET_HEIGHT = 125;
		#endregion

		// Application form constants
		private const string FORM_NAME = "Converter";

		private const float CENTIMETER_PER_INCH = 2.54f;
		private const string DEFAULT_FONT_NAME = "Arial";
		private const int DEFAULT_FONT_SIZE_TWIPS = 200;
		#endregion

		#region Data members
		// Used for holding the output presentation
		private Presentation				myPresentation;

		private TableCollection				myTableCollection;
		private ImageCollection				myImageCollection;
		private string						myPlainText;
		private int							myCurrentSlideNumber = -1;
		private PlaceholderDetailCollection	myPlaceHolderDetailCollection = new PlaceholderDetailCollection();
		private Size						mySize;

		// This is the textcontrol we use to read in the rtf text and subsequently
		// analyse it.
		private TextControl					myTextControl;

		// This is the form used to host the TextControl
		private Form						myForm;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public PowerPointWriter()
		{
			// Read the license from the embedded resources
			Assembly thisAssembly = Assembly.GetExecutingAssembly();
			if (thisAssembly != null)
			{
				// Get the license as an embedded resource
				Stream licenseStream = thisAssembly.GetManifestResourceStream(EMBEDDED_LICENSE_FILE);
				if (licenseStream != null)
				{
					// The byte copy is not used; the position is reset so SetLicense reads the
					// stream from its start.
					byte[] byteArray = new Byte[licenseStream.Length];
					licenseStream.Read(byteArray, 0, (int)licenseStream.Length);
					licenseStream.Position = 0;
					Aspose.Slides.License lic = new Aspose.Slides.License();

					lic.SetLicense(licenseStream);
					licenseStream.Close();
				}
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Read in the text to process
		/// </summary>
		/// <param name="aBinaryArray">char array containing the text</param>
		public void Load( byte[] aBinaryArray )
		{
			// Initialise the TX text control
			InitialiseTxControl();

			// Clear any text that may be present in the input control
			myTextControl.Clear();

			//insert binary text into text control
			myTextControl.Load(aBinaryArray, BinaryStreamType.MSWord);

			// Save out the plain text of the document and use plain text
			// as a short position lookup
			myTextControl.Save(out myPlainText, StringStreamType.PlainText);
		}
		
		/// <summary>
		/// Write the presentation to the target file
		/// </summary>
		/// <param name="aFileName">the target filename</param>
		public void Write(string aFileName)
		{
			// Output the PPT to the specified file
			if (myPresentation != null)
			{
				myPresentation.Write(aFileName);
			}

			// The host form is disposed even when no presentation was built, so Load must run
			// again before another conversion.
			myForm.Dispose();
			myForm = null;
		}

		/// <summary>
		/// Convert the richtext into powerpoint format
		/// </summary>
		[CLSCompliantAttribute(false)]
		public virtual void ConvertRtfToPpt(string aName, string aTitleStyle, string aSubtitleStyle)
		{
			// Read the presentation template from the embedded resource
			Assembly thisAssembly = Assembly.GetExecutingAssembly();
			if (thisAssembly != null)
			{
				// Get the ppt template file as an embedded resource
				Stream presentationStream = thisAssembly.GetManifestResourceStream(EMBEDDED_PPT_TEMPLATE_FILE);
				if (presentationStream != null)
				{
					myPresentation = new Presentation(presentationStream);
					presentationStream.Close();
				}
			}

			// If the template resource is missing, myPresentation is null here and this line
			// throws.
			myPresentation.Title		= aName;
			myPresentation.Author		= System.Environment.UserName;
			myPresentation.Company		= string.Empty;
			mySize						= myPresentation.SlideSize ;

			// Clears the template's dummy text on all existing slides before any content is
			// written.
			CleanUpPlaceholders();

			// For processing we run through the rtf document one character at a time

			int i			= 0;	// Loop position
			int length		= this.myTextControl.Text.Length;		
			int portionLength = 0;

			myTableCollection	= this.myTextControl.Tables ;		// Extracted so that we only access the collection once
			myImageCollection	= this.myTextControl.Images ;		// Extracted so that we only access the collection once

			// The loop walks plain-text positions, not control positions, and converts each to a
			// short position before selecting. The bound is inclusive of length, so the last pass
			// may select past the final character.
			for (i = 0; i <= length; )
			{
				// Need to check if we are at a table
				this.myTextControl.Select(ShortPositionFromPosition(i), 1);

				// A one-character selection inside a table makes Tables.GetItem return that table,
				// which is how a table start is detected.
				TXTextControl.Table	table = myTextControl.Tables.GetItem() as TXTextControl.Table;
				if( table != null )
				{
					ReadAndProcessTable(table);
					// Selecting the whole table makes Selection.Length its span in short
					// positions, used below to jump past it.
					table.Select() ;
					// Move cursor to next paragraph - our processing routine does not handle long tables
					// - surreptititiously I know...
					int tableEnd = ShortPositionFromPosition(i);
					tableEnd += this.myTextControl.Selection.Length;
					// i is converted back to plain-text position so the outer loop resumes after
					// the table.
					i = PositionFromShortPosition(tableEnd) ;
				}
				else
				{
					// Need to check if we are at an image
					TXTextControl.Image	image = GetImageAt(ShortPositionFromPosition(i));
					if( image != null )
					{
						ReadAndProcessPicture(image);
						// An image occupies one character, so one step moves past it.
						i++ ;
					}
					else
					{
						// Add the portion up until we reach the break
						PortionCollection	aPortionCollection	= new PortionCollection() ;
						Portion				portion				= new Portion();
						bool				isFirst				= true ;
						bool				portionAdded		= true ;
						// The scan stops at a paragraph break, at an image or at a table. The
						// break is only looked for where two characters remain, so the last
						// paragraph, which has no break, is read to the end of the text.
						for (; (i + portionLength < length) &&
							((i + portionLength + 2 > this.myTextControl.Text.Length) ||
							!this.myTextControl.Text.Substring(i + portionLength, 2).Equals(PARAGRAPH_BREAK));
							portionLength++)
						{
							this.myTextControl.Select(ShortPositionFromPosition(i + portionLength), 1);
							if( GetImageAt(ShortPositionFromPosition(i + portionLength)) != null )
							{
								// Stopping on an image or table leaves i on that object, so the
								// break length is not added and the next outer pass handles the
								// object.
								portionAdded		= false ;
								break ;
							}

							if( this.myTextControl.Tables.GetItem() != null )
							{
								portionAdded		= false ;
								break ;
							}

							// Each character is either appended to the current portion or starts a
							// new one when its formatting differs.
							portion = AddCharacter(isFirst, aPortionCollection, portion);
							isFirst = false ;
						}

						// Add the last portion
						aPortionCollection.Add(portion);

						// Add the portion to the slide including setting the base font etc.
						if (TrimText(this.myTextControl.Text.Substring(i, portionLength)) != null &&
							TrimText(this.myTextControl.Text.Substring(i, portionLength)).Length > 0)
						{
							int start = ShortPositionFromPosition(i);
							// The style is read from the first character only, since a
							// full-paragraph selection can mix styles and return an empty string.
							this.myTextControl.Select(start, 1);
							string currentFormattingStyle = this.SelectionFormattingStyle;
							this.myTextControl.Select(start, portionLength);

							// A title always starts a new slide; subtitle and normal text go on
							// the current slide.
							if (currentFormattingStyle.Equals(aTitleStyle, StringComparison.CurrentCultureIgnoreCase))
							{
								ProcessTitle(this.myTextControl.Selection, aPortionCollection) ;
							}
							else if (currentFormattingStyle.Equals(aSubtitleStyle, StringComparison.CurrentCultureIgnoreCase))
							{
								ProcessSubtitle(this.myTextControl.Selection, aPortionCollection) ;
							}
							else
							{
								ProcessNormal(this.myTextControl.Selection, aPortionCollection) ;
							}
						}
						// Adding 2 skips the "\r\n" that ended the paragraph.
						i				+= portionLength + (portionAdded ? 2 : 0) ;
						portionLength	= 0 ;
					}
				}
			}

			// Runs after all slides exist so tables on every slide are rearranged once.
			MaximiseTableSpace() ;
		}

		/// <summary>
		/// Processes the text of a main title 
		/// </summary>
		/// <param name="aSelection">The text to be used as the title</param>
		/// <param name="aPortionCollection">the formatted portions of the title text</param>
		private void ProcessTitle(Selection aSelection, PortionCollection aPortionCollection)
		{
			// Each title moves to the next slide index, and GetSlide adds the slide if it
			// does not yet exist.
			myCurrentSlideNumber++;
			Slide	aSlide	= GetSlide(myCurrentSlideNumber);
			for (int placeholderCount = 0; placeholderCount < aSlide.Placeholders.Count; placeholderCount++)
			{
				Placeholder placeHolder = aSlide.Placeholders[placeholderCount];
				if ((placeHolder.PlaceholderType == PlaceholderType.CenteredTitle) ||
					(placeHolder.PlaceholderType == PlaceholderType.Title))
				{
					TextHolder	holder = aSlide.Placeholders[placeholderCount] as TextHolder;
					if (holder != null)
					{
						// The first write to a placeholder on a given slide clears its template
						// text; later writes are kept.
						RemoveDummyPlaceholderText(myCurrentSlideNumber, placeHolder, holder);

						holder.Paragraphs.Add(new Aspose.Slides.Paragraph());
						foreach( Portion portion in aPortionCollection )
						{
							// Portions always go into paragraph 0, so a second title on the same
							// slide is appended to the first.
							holder.Paragraphs[0].Portions.Add(portion);
						}
					}
				}
			}
		}


		/// <summary>
		/// Processes the text of the subtitle 
		/// </summary>
		/// <param name="aSelection">selection containing the text with formatting</param>
		/// <param name="aPortionCollection">the formatted portions of the subtitle text</param>
		private void ProcessSubtitle(Selection aSelection, PortionCollection aPortionCollection)
		{
			// Text before any title goes on the first slide rather than index -1.
			if (myCurrentSlideNumber < 0)
			{
				myCurrentSlideNumber = 0;
			}

			Slide	aSlide	= GetSlide(myCurrentSlideNumber);
			if (aSlide != null)
			{
				for (int i = 0; i < aSlide.Placeholders.Count; i++)
				{
					Placeholder placeHolder	= aSlide.Placeholders[i];
					if ((placeHolder.PlaceholderType == PlaceholderType.Body) ||
						(placeHolder.PlaceholderType == PlaceholderType.Subtitle))
					{
						TextHolder	holder	= aSlide.Placeholders[i] as TextHolder ;
						if (holder != null)
						{
							RemoveDummyPlaceholderText(myCurrentSlideNumber, placeHolder, holder);

							holder.Paragraphs.Add(new Aspose.Slides.Paragraph());

							int	count	= holder.Paragraphs	.Count - 1;
							holder.Paragraphs[count].HasBullet	= 1 ;
							// Subtitles are depth 0 bullets; normal paragraphs use depth 1, so
							// subtitles sit one level above them.
							holder.Paragraphs[count].Depth		= 0;
							holder.Paragraphs[count].BulletHeight	= BULLET_HEIGHT ;

							foreach(Portion textPortion in aPortionCollection)
							{
								holder.Paragraphs[count].Portions.Add(textPortion) ;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Processes the text of a normal paragraph 
		/// </summary>
		/// <param name="aSelection">selection containing the text with formatting</param>
		/// <param name="aPortionCollection">the formatted portions of the paragraph text</param>
		private void ProcessNormal(Selection aSelection, PortionCollection aPortionCollection)
		{
			if (myCurrentSlideNumber < 0)
			{
				myCurrentSlideNumber = 0;
			}

			Slide	aSlide	= GetSlide(myCurrentSlideNumber);
			if (aSlide != null)
			{
				for (int i = 0; i < aSlide.Placeholders.Count; i++)
				{
					Placeholder placeHolder	= aSlide.Placeholders[i];
					if ((placeHolder.PlaceholderType == PlaceholderType.Body) ||
						(placeHolder.PlaceholderType == PlaceholderType.Subtitle))
					{
						TextHolder	holder	= aSlide.Placeholders[i] as TextHolder ;
						if (holder != null)
						{
							RemoveDummyPlaceholderText(myCurrentSlideNumber, placeHolder, holder);

							holder.Paragraphs.Add(new Aspose.Slides.Paragraph());
							int	count	= holder.Paragraphs	.Count - 1;
							// Normal text is nested one level under subtitles.
							holder.Paragraphs[count].Depth = 1 ;

							ListType	list = GetListFormatType(aSelection) ;
							if( list == ListType.Numbered )
							{
								holder.Paragraphs[count].HasBullet = 1 ;
								holder.Paragraphs[count].BulletType = BulletType.Numbered ;
							}
							else if( list == ListType.Bulleted )
							{
								holder.Paragraphs[count].HasBullet = 1 ;
								holder.Paragraphs[count].BulletType = BulletType.Symbol ;
							}
							else
							{
								holder.Paragraphs[count].HasBullet = 0 ;
							}

							TXTextControl.HorizontalAlignment alignment	= GetSelectionAlignment(aSelection) ;
							// Alignments not listed keep the paragraph's default.
							switch( alignment )
							{
								case TXTextControl.HorizontalAlignment.Center :
									holder.Paragraphs[count].Alignment	= TextAlignment.Centered ;
									break ;
								case TXTextControl.HorizontalAlignment.Right :
									holder.Paragraphs[count].Alignment	= TextAlignment.Right ;
									break ;
								case TXTextControl.HorizontalAlignment.Left :
									holder.Paragraphs[count].Alignment	= TextAlignment.Left ;
									break ;
								case TXTextControl.HorizontalAlignment.Justify :
									holder.Paragraphs[count].Alignment	= TextAlignment.Justified ;
									break ;
							}

							holder.Paragraphs[count].BulletHeight	= BULLET_HEIGHT ;

							foreach(Portion textPortion in aPortionCollection)
							{
								holder.Paragraphs[count].Portions.Add(textPortion) ;
							}
						}
					}
				}
			}
		}

		[CLSCompliantAttribute(false)]
		public void ReadAndProcessPicture(TXTextControl.Image anImage)
		{
			myTextControl.InputPosition = new InputPosition( anImage.TextPosition ) ;
			int	page	= myTextControl.InputPosition.Page ;
			// TX pages are 1-based. A picture on a later page than the current slide moves only
			// one slide forward, however many pages it skips.
			if( (page - 1) > myCurrentSlideNumber )
			{
				myCurrentSlideNumber = Math.Max(myCurrentSlideNumber + 1, 0) ;
			}

			string				originalExportName		= anImage.ExportFileName ;
			ImageSaveMode		originalSaveMode		= anImage.SaveMode ;
			int					originalExportFormat	= anImage.ExportFilterIndex ;
			// Export settings are changed temporarily so saving to XML writes this image out as a
			// file; they are restored at the end.
			anImage.ExportFilterIndex = 1 ;
			string				imageFileName			= Path.GetTempFileName() ;
			string				xmlFileName				= Path.GetTempFileName() ;
			anImage.ExportFileName	= imageFileName;
			anImage.SaveMode		= ImageSaveMode.WithAbsoluteFileName;
			myTextControl.Save(xmlFileName, StreamType.XMLFormat);
			// Only the image file written beside the XML is needed.
			File.Delete(xmlFileName);

			// Extrapolate the image folder expected to be created by TX text control
			string	expectedFolderName	= Path.GetFileName(xmlFileName).Replace(".tmp", "_Images") ;
			string	folder				= Path.GetDirectoryName(xmlFileName) + "\\" + expectedFolderName ;
			if( Directory.Exists(folder) )
			{
				// The exported image keeps the temp file's base name with a ".bmp" extension.
				string fileName			= Path.GetFileName(imageFileName).Replace(".tmp", ".bmp") ;
				string	bmpFile			= folder + "\\" + fileName ;

				int			pictureIndex		= myPresentation.Pictures.Add(new Picture(myPresentation, bmpFile)) ;
				Slide		slide				= GetSlide(myCurrentSlideNumber);
				if (slide != null)
				{
					int	left		= 0 ;
					int	top			= 0 ;
					int	maximumWidthSoFar = 0 ;
					AdjustSlideForNewShape(slide, null, ref left, ref top, ref maximumWidthSoFar, anImage.Size.Width, anImage.Size.Height) ;

					PictureFrame	pf = slide.Shapes.AddPictureFrame(pictureIndex, left, top, maximumWidthSoFar,
						Math.Min(anImage.Size.Height, myPresentation.SlideSize.Height - top - System.Convert.ToInt32(TWIPS_PER_CM * BOTTOM_MARGIN_CM))) ;
					pf.PictureId = pictureIndex ;		// We only have one picture at this time
					// The frame is sent backward so text placeholders stay in front of the
					// picture.
					pf.ZOrder(ZOrderCmd.SendBackward) ;
				}
				Directory.Delete(folder, true) ;
			}
			File.Delete(imageFileName) ;

			anImage.ExportFileName	= originalExportName;
			anImage.SaveMode		= originalSaveMode ;
			anImage.ExportFilterIndex = originalExportFormat ;
		}

		[CLSCompliantAttribute(false)]
		public void ReadAndProcessTable(TXTextControl.Table anInputTable)
		{
			if (myCurrentSlideNumber < 0)
			{
				myCurrentSlideNumber = 0;
			}

			int					rowCount			= anInputTable.Rows.Count ;
			int					columnCount			= anInputTable.Columns.Count ;
			TableCellCollection	textTableCells		= anInputTable.Cells ;		// Want fixed position

			// Add the table to the current slide/shape
			Slide	slide		= GetSlide(myCurrentSlideNumber) ;
			if (slide != null)
			{
				int	top				= 0 ;
				int	left			= 0 ;

				// 3000 × 3000 is only an initial size; position and width are set after layout
				// below.
				Aspose.Slides.Table	pptTable			= slide.Shapes.AddTable(left, top, 3000, 3000, columnCount, rowCount) ;

				for(int currentRow = 0; currentRow < rowCount; currentRow++)
				{
					for(int currentColumn = 0; currentColumn < columnCount; currentColumn++)
					{
						// TX cell indices are 1-based, while the Aspose GetCell call takes column
						// then row from 0.
						TableCell	aTextCell = textTableCells.GetItem(currentRow + 1, currentColumn + 1);
						// Cell.Start is 1-based, so one is subtracted to get a selection start.
						myTextControl.Select(aTextCell.Start - 1, aTextCell.Length) ;

						PortionCollection	aPortionCollection	= new PortionCollection() ;
						Portion				portion				= new Portion();
						int					portionStart		= PositionFromShortPosition(aTextCell.Start - 1) ;
						int					portionEnd			= portionStart +
							(aTextCell.Length > 0 ? this.myTextControl.Selection.Text.Length : 0) ;
						int					portionLength		= 0 ;
						bool				isFirst				= true ;

						for (; (portionStart + portionLength < portionEnd) &&
							(portionStart + portionLength + 2 < this.myTextControl.Text.Length);
							portionLength++)
						{
							this.myTextControl.Select(ShortPositionFromPosition(portionStart + portionLength), 1);
							// A break inside a cell closes the current portion, so each paragraph
							// of the cell becomes its own portion.
							if (this.myTextControl.Selection.Text == PARAGRAPH_BREAK)
							{
								if (!aPortionCollection.Contains(portion))
								{
									aPortionCollection.Add(portion);
								}
								portion = new Portion();
								// The extra step skips the second character of "\r\n".
								portionLength++;
							}
							else
							{
								portion = AddCharacter(isFirst, aPortionCollection, portion);
							}
							isFirst = false ;
						}

						aPortionCollection.Add(portion);
						if (TrimText(this.myTextControl.Text.Substring(portionStart, portionLength)) != null &&
							TrimText(this.myTextControl.Text.Substring(portionStart, portionLength)).Length > 0)
						{
							this.myTextControl.Select(portionStart, portionLength) ;
							// Cells with only whitespace are left empty.
							Cell currentCell = pptTable.GetCell(currentColumn, currentRow);
							InsertParagraph(currentCell.TextFrame, aPortionCollection);
						}
					}
				}

				int	maximumWidthSoFar = 0 ;
				// The table itself is excluded so its own size does not push it below itself.
				AdjustSlideForNewShape(slide, pptTable, ref left, ref top, ref maximumWidthSoFar, pptTable.Width, pptTable.Height) ;
				pptTable.Y = top ;
				pptTable.Width = maximumWidthSoFar ;
			}
		}
		#region PowerPoint Helper Methods
		/// <summary>
		/// Initialises the text control.
		/// </summary>
		private void InitialiseTxControl()
		{
			// Create an untitled form on which the input
			// TextControl is put
			this.myForm						= new Form();
			this.myForm.Name				= FORM_NAME;
			this.myForm.ShowInTaskbar		= false;
			// The form is invisible and zero-sized; it exists only to host the TextControl, which
			// needs a shown parent.
			this.myForm.Opacity				= 0;
			this.myForm.Size				= new Size(0,0);
	
			// Create the TextControl object
			this.myTextControl				= new TextControl();
			// Page layout view keeps page numbers available for InputPosition.Page in
			// ReadAndProcessPicture.
			this.myTextControl.ViewMode		= TXTextControl.ViewMode.PrintLayout;
			this.myForm.Controls.Add(this.myTextControl);
	
			// Show the form minimized
			myForm.WindowState = FormWindowState.Minimized;
			myForm.Show();
			// Selections are read programmatically while the form is not focused.
			myTextControl.HideSelection = false;
		}

		private int GetFontId(string fontName)
		{
			// Use the first font as the default (a hack)
			for(int i = 0; i < myPresentation.Fonts.Count; i++)
			{
				if(fontName.CompareTo( myPresentation.Fonts[i].FontName) == 0)
				{
					return i ;
				}
			}

			// Add a new font
			FontEntity fontDefn = new FontEntity(myPresentation, myPresentation.Fonts[0]);
			fontDefn.FontName	= fontName;
			fontDefn.CharSet	= FontCharSet.Default;
			fontDefn.Family		= Aspose.Slides.FontFamily.Auto;
			// Returns the new font's index, which becomes the portion's FontIndex.
			return myPresentation.Fonts.Add(fontDefn);
		}

		private Aspose.Slides.Rectangle CreateTextRectangle( Slide aSlide, int aX, int aY, Selection aSelection)
		{
			// The box is centred with aX margins on both sides, and its initial height equals the
			// font size.
			Aspose.Slides.Rectangle	tr		= aSlide.Shapes.AddRectangle(aX, aY, mySize.Width - aX * 2, aSelection.FontSize);
			tr.AddTextFrame("");
			tr.TextFrame.WrapText		= true ;

			// By default the line is showing - sometimes this messes us up on our display - so throw it away
			tr.LineFormat.ShowLines		= false;
			return tr ;
		}

		private void InsertParagraph( Aspose.Slides.TextFrame aTextFrame, PortionCollection aPortionCollection )
		{
			int		portionCount	= aPortionCollection.Count ;
			Aspose.Slides.Paragraph	firstParagraph	= aTextFrame.Paragraphs[0] ;
			// One paragraph per portion, each cloned from the first so it keeps the frame's
			// default formatting.
			while( aTextFrame.Paragraphs.Count < portionCount )
			{
				aTextFrame.Paragraphs.Add(new Aspose.Slides.Paragraph(firstParagraph)) ;
			}

			for( int i = 0 ; i < aPortionCollection.Count ; i++)
			{
				aTextFrame.Paragraphs[i].Portions.Add(aPortionCollection[i]) ;
			}
		}
		
		private bool AdjustSlideForNewShape(Slide aSlide, Shape aIgnoreThisShapeInCalculations,
			ref int aX, ref int aY, ref int maximumWidthOfShape, int aWidth, int aHeight )
		{
			// The new shape goes below the lowest non-text shape already on the slide, and never
			// higher than 2 cm from the top.
			aY							= System.Convert.ToInt32(TWIPS_PER_CM * TOP_MARGIN_CM) ;	// Base line of the new object
			maximumWidthOfShape			= aWidth ;			// Now set this width of the shape to the maximum we have seen so far
			
			// Determine the actual area occupied by objects so far placed on the slide
			for(int i = 0 ; i < aSlide.Shapes.Count ; i++ )
			{
				Shape	shape	= aSlide.Shapes[i] ;
				if( !shape.IsTextHolder && shape != aIgnoreThisShapeInCalculations )
				{
					aY = Math.Max(aY, shape.Y + shape.Height) ;
					maximumWidthOfShape = Math.Max(maximumWidthOfShape, shape.Width) ;
				}
			}

			Placeholder		titlePlaceholder	= aSlide.Placeholders[0] ;
			int				titlePlaceholderMargin	= titlePlaceholder.X ;
			// The shape is right-aligned with a 1 cm right margin, but never closer than 1 cm to
			// the left edge.
			aX									= Math.Max(TWIPS_PER_CM, (myPresentation.SlideSize.Width - maximumWidthOfShape) - (TWIPS_PER_CM)) ;
			int				rightMostPoint		= myPresentation.SlideSize.Width - aX - TWIPS_PER_CM ;

			// The width is capped so the shape ends 1 cm inside the right edge.
			maximumWidthOfShape					= Math.Min(maximumWidthOfShape, rightMostPoint) ;

			for(int i = 0 ; i < aSlide.Placeholders.Count ; i++ )
			{
				Placeholder		placeHolder	= aSlide.Placeholders[i] ;
				if( placeHolder.PlaceholderType != PlaceholderType.Title && 
					placeHolder.PlaceholderType != PlaceholderType.CenteredTitle )
				{	// Main text box needs to change height
					// Only placeholders that reach below the new shape's top are adjusted.
					if( placeHolder.Y + placeHolder.Height > aY )
					{
						int		bottomMargin		= System.Convert.ToInt32(TWIPS_PER_CM * BOTTOM_MARGIN_CM) ;
						int		newHeight			= Math.Min(aHeight, (myPresentation.SlideSize.Height - aY - bottomMargin)) ;

						// If the shape starts in the left half, the body placeholder moves below
						// it; otherwise it narrows to the space left of the shape.
						if (aX < myPresentation.SlideSize.Width / 2)
						{
							placeHolder.Y			= aY + newHeight ;
							// The height is at least 100 units, so a very tall shape can push the
							// placeholder past the bottom margin.
							placeHolder.Height		= Math.Max(100, myPresentation.SlideSize.Height - aY - newHeight - bottomMargin) ;
							if( placeHolder.Y + placeHolder.Height > myPresentation.SlideSize.Height - bottomMargin )
							{
								// 10 pt in twips, an extra gap above the bottom margin.
								placeHolder.Y			= myPresentation.SlideSize.Height - placeHolder.Height - bottomMargin - 10 * TWIPS_PER_POINT ;
							}
						}
						else
						{
							if (placeHolder.Width != myPresentation.SlideSize.Width - maximumWidthOfShape - titlePlaceholderMargin)
							{
								placeHolder.Width		= myPresentation.SlideSize.Width - maximumWidthOfShape - titlePlaceholderMargin ;
							}
						}
					}
				}
			}

			for(int i = 0 ; i < aSlide.Shapes.Count ; i++ )
			{
				// At the moment we move the shape into the new position just below the right most
				// shape in the slide. This could result in off range shapes but we really
				// do not have enough information to fix this automatically.
				Shape	shape			= aSlide.Shapes[i] ;
				if( !shape.IsTextHolder )
				{
					// Every non-text shape is moved to the same X, not just the new one.
					shape.X				= aX ;
				}

				if( shape.Height + shape.Y > myPresentation.SlideSize.Height  )
				{	// HACK
					shape.Height		= Math.Max(100, myPresentation.SlideSize.Height - shape.Y) ;
				}
			}

			return true ;
		}

		private TXTextControl.Image GetImageAt(int aPosition)
		{
			IEnumerator	enumerator	= myImageCollection.GetEnumerator() ;
			while( enumerator.MoveNext() )
			{
				TXTextControl.Image		image	= enumerator.Current as TXTextControl.Image ;
				// Image positions are one higher than the short positions used here.
				if( image.TextPosition == aPosition + 1 )	// textPosition appears to be 1 based
				{
					return image ;
				}
			}

			return null ;
		}

		/// <summary>
		/// Return the specified slide - add an additional slide if needed
		/// </summary>
		/// <param name="aSlideNumber"></param>
		/// <returns></returns>
		private Slide GetSlide(int aSlideNumber)
		{
			Slide	slide	= null ;
			// Only one slide is added per call, so callers must request indices at most one past
			// the last slide.
			if (aSlideNumber + 1 > this.myPresentation.Slides.Count)
			{
				slide = this.myPresentation.AddBodySlide();

				// Initialise the title and body texts to blank so that we can write to them
				for (int i = 0 ; i < slide.Placeholders.Count ; i++ )
				{
					// A new slide's placeholders are cleared at once, keyed by the slide index
					// requested.
					RemoveDummyPlaceholderText(aSlideNumber, slide.Placeholders[i],
						slide.Placeholders[i] as TextHolder);
				}
			}
			else
			{
				slide = this.myPresentation.Slides[aSlideNumber];
			}

			return slide;
		}
		#endregion

		#region Text Processing helper methods
		private Portion AddCharacter( bool isFirst, PortionCollection aPortionCollection, Portion aPortion)
		{
			string portionText	= myTextControl.Selection.Text ;
			// A break caught by a one-character selection must not appear in the slide text.
			if( portionText.IndexOf( PARAGRAPH_BREAK ) != -1 )
			{
				portionText	= portionText.Replace(PARAGRAPH_BREAK, string.Empty) ;
			}

			if (isFirst)
			{
				aPortion.FontIndex		= (short)GetFontId(this.SelectionFontName);
				aPortion.FontBold		= this.IsSelectionBold;
				aPortion.FontColor		= this.SelectionForeColor;
				// TX sizes are in twips; dividing by 20 gives points, so 240 twips becomes 12 pt.
				aPortion.FontHeight		= (short)(this.SelectionFontSize / TWIPS_PER_POINT);
				aPortion.FontEmbossed	= false;
				aPortion.FontItalic		= this.IsSelectionItalic;
				aPortion.FontShadow		= false;
				aPortion.FontUnderline	= this.SelectionUnderline != FontUnderlineStyle.None;
				aPortion.Text			= portionText;
			}
			else
			{
				// Any change in font, size, colour, bold, italic or underline ends the current
				// portion. Emboss and shadow are always false, so they never trigger a split.
				if ((aPortion.FontIndex != (short)GetFontId(this.SelectionFontName)) ||
					(aPortion.FontBold != this.IsSelectionBold) ||
					(aPortion.FontHeight != this.SelectionFontSize / TWIPS_PER_POINT) ||
					(aPortion.FontColor.ToArgb() != this.SelectionForeColor.ToArgb()) ||
					(aPortion.FontItalic != this.IsSelectionItalic) ||
					(aPortion.FontUnderline != (this.SelectionUnderline != FontUnderlineStyle.None)))
				{
					// An empty portion is dropped instead of being added.
					if( aPortion.Text.Length > 0 )
					{
						aPortionCollection.Add(aPortion);
					}

					aPortion = new Portion() ;
					aPortion.FontIndex		= (short)GetFontId(this.SelectionFontName);
					aPortion.FontBold		= this.IsSelectionBold;
					aPortion.FontColor		= this.SelectionForeColor;
					aPortion.FontHeight		= (short)(this.SelectionFontSize / TWIPS_PER_POINT);
					aPortion.FontEmbossed	= false;
					aPortion.FontItalic		= this.IsSelectionItalic;
					aPortion.FontShadow		= false;
					aPortion.FontUnderline	= this.SelectionUnderline != FontUnderlineStyle.None;
					aPortion.Text			= portionText;
				}
				else
				{
					aPortion.Text += portionText;
				}
			}
			return aPortion;
		}

		private string TrimText(string anInputString)
		{
			return anInputString.Trim() ;
		}
		#endregion

		#region Selection Properties
		/// <summary>
		/// The background color of the text control
		/// </summary>
		public Color BackgroundColor
		{
			get
			{
				return this.myTextControl.BackColor;
			}
			set
			{
				this.myTextControl.BackColor = value;
			}
		}

		public Color SelectionForeColor
		{
			get
			{
				Color	foreColor	= Color.Black;
				
				// Something wrong with TX text control and performing a common value selected
				// check stuffs .Net for some hefty bizarre reason.
				try
				{
					if (this.myTextControl.Selection.IsCommonValueSelected(Selection.Attribute.ForeColor))
					{
						foreColor = this.myTextControl.Selection.ForeColor;
					}
				}
				catch(AccessViolationException)
				{
				}
				return foreColor;
			}
			set
			{
				this.myTextControl.Selection.ForeColor = value;
			}
		}

		public Color SelectionTextBackColor
		{
			get
			{
				Color		backColor	= Color.White;
				
				// Something wrong with TX text control and performing a common value selected
				// check stuffs .Net for some hefty bizarre reason.
				try
				{
					if (this.myTextControl.Selection.IsCommonValueSelected(Selection.Attribute.TextBackColor))
					{
						backColor = this.myTextControl.Selection.TextBackColor;
					}
				}
				catch(AccessViolationException)
				{
				}
				return backColor;
			}
		}
		#endregion

		#region Placeholder Management
		private void CleanUpPlaceholders()
		{
			// In a specified time we can't guarantee that there will be paragraphs for
			// all placeholders, leaving the dummy text "remove" in strange positions.
			// To fix this we will run through the placeholders in this presentation
			// and ensure none contain the dummy text.
			for (int aSlideCounter = 0; aSlideCounter < this.myPresentation.Slides.Count; aSlideCounter++)
			{
				Slide slide = this.myPresentation.Slides[aSlideCounter];
				for (int aPlaceHolderCounter = 0; aPlaceHolderCounter < slide.Placeholders.Count; aPlaceHolderCounter++)
				{
					// Initialise the title and body texts to blank so that we can write to them
					this.RemoveDummyPlaceholderText(aSlideCounter,
						slide.Placeholders[aPlaceHolderCounter],
						slide.Placeholders[aPlaceHolderCounter] as TextHolder);
				}
			}
		}

		private void RemoveDummyPlaceholderText(int aSlideNumber, Placeholder aPlaceHolder, TextHolder aTextHolder)
		{
			// We initialise the placeholders one slide at a time - will stop unneeded
			// processing
			bool foundPlaceHolderAndSlide = false;
			// A placeholder type is cleared once per slide. Clearing again would remove text
			// already written to it.
			foreach(PlaceholderDetail aPlaceHolderDetail in this.myPlaceHolderDetailCollection)
			{
				if ((aPlaceHolder.PlaceholderType == aPlaceHolderDetail.HolderType) &&
					(aSlideNumber == aPlaceHolderDetail.SlideNumber))
				{
					foundPlaceHolderAndSlide = true;
					break;
				}
			}

			if (foundPlaceHolderAndSlide == false)
			{
				// This assumes the placeholder still has at least one paragraph to remove.
				aTextHolder.Text.Remove(0, aTextHolder.Text.Length);

				// Remove the dummy paragraph from the placeholder
				aTextHolder.Paragraphs.RemoveAt(0);
				
				// Add details that this placeholder has been reset
				PlaceholderDetail aPlaceHolderDetail = new PlaceholderDetail();
				aPlaceHolderDetail.HaveResetLayout = true;
				aPlaceHolderDetail.HolderType = aPlaceHolder.PlaceholderType;
				aPlaceHolderDetail.SlideNumber = aSlideNumber;
				this.myPlaceHolderDetailCollection.Add(aPlaceHolderDetail);
			}
		}

		/// <summary>
		/// The available size of the tables is governed by the maximum body size
		/// so maximize the use of the space
		/// </summary>
		private void MaximiseTableSpace()
		{
			foreach(Slide aSlide in myPresentation.Slides)
			{
				Placeholder				holder								= null ;
				bool					mainTextPlaceHolderHasNoDummyText	= false ;
				for( int i = 0 ; i < aSlide.Placeholders.Count ; i++ )
				{
					Placeholder		placeHolder	= aSlide.Placeholders[i] ;
					if( placeHolder.PlaceholderType == PlaceholderType.Body )
					{
						holder	= placeHolder ;
						TextHolder	textHolder	= aSlide.Placeholders[i] as TextHolder ;
						// A body placeholder with no paragraphs received no text. Tables then take
						// all the space right of its X.
						if( textHolder != null && textHolder.Paragraphs.Count == 0 )
						{
							mainTextPlaceHolderHasNoDummyText	= true ;
						}
					}
				}

				bool					slideContainsTable	= false ;
				// try moving shapes to the right - but only if they are tables
				foreach( Shape shape in aSlide.Shapes)
				{
					if( shape is Aspose.Slides.Table )
					{
						slideContainsTable	= true ;
					}
				}

				if( slideContainsTable )
				{
					int				maximumWidth		= myPresentation.SlideSize.Width ;
					// Otherwise the tables start 1 cm past the slide's middle.
					int				halfSlideWidth		= maximumWidth / 2 + TWIPS_PER_CM ;
					if( mainTextPlaceHolderHasNoDummyText == true )
					{
						halfSlideWidth	= holder.X ;
					}

					// Maximise the width of the main placeholder
					holder.Width					= halfSlideWidth - TWIPS_PER_CM ;

					// Maximise the width of all shapes
					foreach( Shape shape in aSlide.Shapes)
					{
						// Pictures need to retain their aspect ratio
						if( !shape.IsTextHolder && !(shape is PictureFrame) )
						{
							shape.X = halfSlideWidth ;
							if( shape is Aspose.Slides.Table )
							{
								// Tables stretch to 1 cm from the right edge. Pictures are skipped
								// to keep their aspect ratio.
								shape.Width				= maximumWidth - halfSlideWidth - TWIPS_PER_CM ;
							}
						}
					}
				}
			}
		}
		#endregion

		#region Selection properties required to build paragraph
		private double SelectionIndentationCm
		{
			get
			{
				try
				{
					// Twips to cm, using integer division, so 850 twips gives 1, not 1.5.
					return (this.myTextControl.Selection.ParagraphFormat.LeftIndent / TWIPS_PER_CM);
				}
				catch(AccessViolationException)
				{
					return 0 ;
				}
			}
		}

		private bool IsSelectionBulletedList
		{
			get
			{
				try
				{
					return this.myTextControl.Selection.ListFormat.Type == ListType.Bulleted ;
				}
				catch(AccessViolationException)
				{
					return false ;
				}
			}
		}

		private bool IsSelectionNumberedList
		{
			get
			{
				try
				{
					return this.myTextControl.Selection.ListFormat.Type == ListType.Numbered ;
				}
				catch(AccessViolationException)
				{
					return false ;
				}
			}

		}

		private bool IsSelectionRestartedNumberedList
		{
			get
			{
				try
				{
					return this.myTextControl.Selection.ListFormat.RestartNumbering ;
				}
				catch(AccessViolationException)
				{
					return false ;
				}
			}
			set
			{
				this.myTextControl.Selection.ListFormat.RestartNumbering = value;
			}

		}

		private string SelectionFontName
		{
			get
			{
				string	fontName	= DEFAULT_FONT_NAME ;

				// Something wrong with TX text control and performing a common value selected
				// check stuffs .Net for some hefty bizarre reason.
				try
				{
					// With mixed fonts in the selection, Arial is used.
					if (this.myTextControl.Selection.IsCommonValueSelected(Selection.Attribute.Font))
					{
						fontName = this.myTextControl.Selection.FontName ;
					}
				}
				catch(AccessViolationException)
				{
				}
				return fontName ;
			}
		}

		private int SelectionFontSize
		{
			get
			{
				// Default font is 10 pt (200 twips)
				int	fontSize	= DEFAULT_FONT_SIZE_TWIPS ;
				
				// Something wrong with TX text control and performing a common value selected
				// check stuffs .Net for some hefty bizarre reason
				try
				{
					if (this.myTextControl.Selection.IsCommonValueSelected(Selection.Attribute.FontSize))
					{
						fontSize = this.myTextControl.Selection.FontSize;
					}
				}
				catch(AccessViolationException)
				{
				}
				return fontSize ;
			}
		}

		private bool IsSelectionBold
		{
			get
			{
				bool isBold	= false ;
				try
				{
					isBold = this.myTextControl.Selection.Bold ;
				}
				catch(AccessViolationException)
				{
				}
				return isBold;
			}
		}

		private bool IsSelectionItalic
		{
			get
			{
				bool isItalic	= false ;
				try
				{
					isItalic = this.myTextControl.Selection.Italic ;
				}
				catch(AccessViolationException)
				{
				}
				return isItalic;
			}
		}

		private FontUnderlineStyle SelectionUnderline
		{
			get
			{
				FontUnderlineStyle	fus	= FontUnderlineStyle.None ;
				try
				{
					fus = this.myTextControl.Selection.Underline ;
				}
				catch(AccessViolationException)
				{
				}
				return fus;
			}
		}

		private string SelectionFormattingStyle
		{
			get
			{
				// An empty style never matches a title or subtitle name, so the paragraph is
				// handled as normal text.
				string	formattingStyle	= string.Empty ;
				
				// Something wrong with TX text control and performing a common value selected
				// check stuffs .Net for some hefty bizarre reason
				try
				{
					if (this.myTextControl.Selection.IsCommonValueSelected(Selection.Attribute.FormattingStyle))
					{
						formattingStyle = this.myTextControl.Selection.FormattingStyle;
					}
				}
				catch(AccessViolationException)
				{
				}
				return formattingStyle;
			}
		}
		#endregion

		#region TX text control helper methods - guarding against crashes
		private TXTextControl.HorizontalAlignment GetSelectionAlignment(Selection aSelection)
		{
			// Unknown or mixed alignment falls back to left.
			TXTextControl.HorizontalAlignment	alignment	= TXTextControl.HorizontalAlignment.Left ;
			
			// Something wrong with TX text control and performing a common value selected
			// check stuffs .Net for some hefty bizarre reason
			try
			{
				if ((aSelection != null) && (aSelection.IsCommonValueSelected(ParagraphFormat.Attribute.Alignment)) &&
					(aSelection.ParagraphFormat != null) )
				{
					alignment = aSelection.ParagraphFormat.Alignment;
				}
			}
			catch(AccessViolationException)
			{
			}
			return alignment ;
		}

		private ListType GetListFormatType(Selection aSelection)
		{
			ListType	type = ListType.NoList ;
			
			// Something wrong with TX text control and performing a common value selected
			// check stuffs .Net for some hefty bizarre reason
			try
			{
				if ((aSelection != null) && (aSelection.ListFormat != null) )
				{
					type = aSelection.ListFormat.Type;
				}
			}
			catch(AccessViolationException)
			{
			}
			return type;
		}
		#endregion

		#region Short Position lookup
		/// <summary>
		/// Returns the position accounting for the fact that TX text control short position
		/// refers to contiguous paragraphs but position refers to non contiguous paragraphs...
		/// </summary>
		/// <param name="aShortPos">the start position using paragraph lengths <b>without</b> the paragraph break</param>
		/// <returns>The actual current position in the control</returns> 
		private int PositionFromShortPosition(int aShortPos)
		{
			// Maps a short position (no paragraph breaks counted) to a position in the plain text,
			// where each "\r\n" takes two characters. With "ab\r\ncd", short position 3 ('d' after
			// skipping the break) gives 5: 'a'→1, 'b'→2, '\r'→4, 'c'→5.
			int		pos	= 0 ;
			for( int i = 0 ; i < aShortPos ; i++ )
			{
				// The break is counted once in short positions but twice in the plain text, so the
				// step over a carriage return is two characters.
				if( myPlainText[pos] == '\r' )
				{
					pos	+= 2 ;
				}
				else
				{
					pos++ ;
				}
			}

			return pos ;
		}

		/// <summary>
		/// Returns the short position accounting for the fact that TX text control short position
		/// refers to contiguous paragraphs but position refers to non contiguous paragraphs...
		/// </summary>
		/// <param name="aPos">the actual position in the control</param>
		/// <returns>The position using paragraph lengths <b>without</b> the paragraph break</returns> 
		private int ShortPositionFromPosition(int aPos)
		{
			// Inverse of PositionFromShortPosition: every character before aPos counts except
			// carriage returns. With "ab\r\ncd", position 5 gives 4, because '\n' is still
			// counted; only '\r' is skipped.
			int		pos	= 0 ;
			// aPos must not exceed the plain text length, or the indexer throws.
			for( int i = 0 ; i < aPos ; i++ )
			{
				if( myPlainText[i] != '\r' )
				{
					pos++ ;
				}
			}

			return pos ;
		}
		#endregion
		#endregion
	}
}
