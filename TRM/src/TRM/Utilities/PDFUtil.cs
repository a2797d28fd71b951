/*
 * Renders a multi-page PDF report with SkiaSharp. Each report has a header band, the project's
 * header and notes, a boxed detail graph, and then one boxed table per trace listing device,
 * cable, notes and events. GetPDF owns the document and moves down each page with a running Y
 * position. It hands that position by reference to drawTrace and DrawText, so every drawn block
 * pushes the next one lower. Page breaks happen between traces and also inside a trace's event
 * table; each break draws the footer, ends the page, begins a new one and redraws the header.
 * Paints, margins and the page counter are static fields shared by all helpers, so one report must
 * finish before another starts.
 */
using System;
using System.IO;
using System.Reflection;
using Common.Localizations;
using Fenberio.TraceViewer.Constants;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.Utilities;
using Fenberio.TraceViewer.Views;
using Prism;
using SkiaSharp;
using TRM.Models;

namespace TRM.Utilities {
	public class PDFUtil {

		/// <summary>
		/// Horizontal anchoring for DrawText: LeftOfPos ends the text at the X position,
		/// CenterOnPos centres it there, and RightOfPos starts it there.
		/// </summary>
		private enum HAlign { LeftOfPos, CenterOnPos, RightOfPos };
		/// <summary>
		/// AbovePos lifts a multi-line block so its last line sits at the Y position; BelowPos
		/// starts the first line there.
		/// </summary>
		private enum VAlign { AbovePos, BelowPos };

		public static readonly string PDFFileExtension = ".pdf";
		/// <summary>
		/// Page size in PDF units. With the 200 margins the content width is 2550 - 2 * 200 = 2150,
		/// and page breaks fall at 3000 - 200 = 2800.
		/// </summary>
		static float width = 2550;
		static float height = 3000;
		static float topMargin = 200;
		static float leftMargin = 200;
		static int maxLine = 0;
		/// <summary>
		/// Running page number. It is incremented just before each footer is drawn and reset to 0
		/// when the document is finished, so footers read 1, 2, 3 and so on.
		/// </summary>
		static int totalPage = 0;

		private static SKPaint textPaint;
		private static SKPaint headerPaint;
		private static SKPaint footerPaint;
		private static SKPaint traceNamePaint;
		private static SKPaint traceDetailsPaint;
		private static SKPaint traceDetailsBoldPaint;
		/// <summary>
		/// X where trace table rows start, 35 inside the graph box: 200 + 35 = 235.
		/// </summary>
		private static float traceLeftMargin;
		/// <summary>
		/// Both logo margins are passed by reference into DrawText in the header and footer, so
		/// they move as text is drawn. Each new page resets them before DrawHeader runs.
		/// </summary>
		private static float logoLeftMargin;
		private static float logoRightMargin;
		private static SKPaint boxPaint;
		private static SKPaint boxPaintLight;
		/// <summary>
		/// Content width of 2150. It is the graph width, the wrap width for centred headings and
		/// the basis of the box X coordinates.
		/// </summary>
		private static int graphWidth;

		static string fontFamily = "Arial";
		private static SKPaint appNamePaint;

		/// <summary>
		/// Writes the whole report into stream. detailGraph is drawn on the first page, the trace
		/// tables come from TraceManager.Current.Traces, and the header, notes and footer text come
		/// from the current project.
		/// </summary>
		public static void GetPDF(Stream stream, GraphPage detailGraph, GraphPage fullGraph) {

			SKDocumentPdfMetadata metadata = new SKDocumentPdfMetadata {
				Author = ProjectManager.HeaderNotes,
				Creation = DateTime.Now,
				Creator = AppResources.TempoReportWriter,
				Keywords = AppResources.Tempo + ", " + AppResources.TRW + ", " + AppResources.Trace + ", " + AppResources.PDF + ", " + AppResources.TDR,
				Modified = DateTime.Now,
				Producer = AppResources.EvnoLor,
				Subject = AppResources.TRWPDFReport,
				Title = ProjectManager.Current.Project.ProjectNotes
			};

			using (SKDocument document = SKDocument.CreatePdf(stream, metadata)) {

				using (SKPaint paint = new SKPaint()) {

					paint.TextSize = 64.0f;
					paint.IsAntialias = true;
					paint.Color = new SKColor(0xFF9CAFB7);
					paint.IsStroke = true;
					paint.StrokeWidth = 3;
					paint.TextAlign = SKTextAlign.Center;

					// Start a new page
					SKCanvas page = document.BeginPage(width, height);

					// The paints of the last report are released before they are replaced.
					foreach (SKPaint oldPaint in new[] { textPaint, headerPaint, footerPaint, traceNamePaint, traceDetailsPaint, traceDetailsBoldPaint, appNamePaint, boxPaint, boxPaintLight }) oldPaint?.Dispose();
					// Base paint at size 60. The other paints are cloned from it at that size, so
					// later TextSize changes on textPaint don't reach them.
					textPaint = new SKPaint {
						IsAntialias = true,
						TextSize = 60,
					};

					headerPaint = textPaint.Clone();

					headerPaint.Typeface = SKTypeface.FromFamilyName(fontFamily, SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

					footerPaint = textPaint.Clone();
					footerPaint.TextSize = 50;

					traceNamePaint = textPaint.Clone();
					traceNamePaint.Typeface = SKTypeface.FromFamilyName(fontFamily, SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

					traceDetailsPaint = textPaint.Clone();
					traceDetailsPaint.Typeface = SKTypeface.FromFamilyName(fontFamily, SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

					traceDetailsBoldPaint = traceDetailsPaint.Clone();
					traceDetailsBoldPaint.Typeface = SKTypeface.FromFamilyName(fontFamily, SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

					appNamePaint = textPaint.Clone();
					appNamePaint.Typeface = SKTypeface.FromFamilyName(fontFamily, SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

					// The first page's body starts at 230, below the header band that DrawHeader
					// ends at Y 150.
					float currentYPos = topMargin + 30;
					float currentXPos = leftMargin;
					graphWidth = (int)(width - leftMargin * 2);

					
					// The graph's height depends on the width it is rendered at. It is needed
					// before drawing to size the box and to place the tables below it.
					int detailGraphHeight = detailGraph.GetRenderHeight(graphWidth);

					// graphWidth / 2 is integer division: 2150 / 2 = 1075, giving a left edge of
					// 1275 - 1075 = 200.
					float detailGraphTopLeftX = width / 2 - graphWidth / 2;
					// The graph's right edge: 1275 + 1075 = 2350. It is used as an X coordinate for
					// the box and the logo line.
					float detailGraphRightX = width / 2 + graphWidth / 2;

					logoLeftMargin = currentXPos;
					// DrawHeader first takes 100 off this value (2285 becomes 2185) to centre the
					// app name.
					logoRightMargin = detailGraphRightX - 65;
					DrawHeader(page);


					currentXPos = width / 2;
					// Header notes are centred on the page; fill turns their line breaks into
					// spaces before wrapping at 2150.
					DrawText(page, headerPaint, ProjectManager.Current.Project.HeaderNotes, ref currentXPos, ref currentYPos, graphWidth, true, HAlign.CenterOnPos, VAlign.BelowPos);

					// Project notes get one blank line before and after. Without notes, 50 units
					// of space keep the graph off the header text.
					textPaint.TextSize = 50;
					if (ProjectManager.Current.Project.ProjectNotes != null
						&& ProjectManager.Current.Project.ProjectNotes != string.Empty) {

						currentXPos = width / 2;

						DrawText(page, textPaint, ProjectManager.Current.Project.ProjectNotes, ref currentXPos, ref currentYPos, graphWidth, true, HAlign.CenterOnPos, VAlign.BelowPos, 1f, 1f);
						
					} else {
						currentYPos += 50;
					}
					float graphyPos = currentYPos; //default graph position
					float detailGraphBottomRightY = currentYPos + detailGraphHeight;
					//=====================
					//DRAW Box
					//=====================
					SKRect rectDetailed = new SKRect(detailGraphTopLeftX-5,graphyPos-5,
						detailGraphRightX+5,detailGraphBottomRightY+5);					

					// Heavy border paint for the graph box and every trace table border; the
					// lighter paint below separates event rows.
					boxPaint = new SKPaint {
						Color = SKColors.Black,
						IsAntialias = true,
						Style = SKPaintStyle.Stroke,
						StrokeWidth = 5
					};

					boxPaintLight = new SKPaint {
						Color = SKColors.Gray,
						IsAntialias = true,
						Style = SKPaintStyle.Stroke,
						StrokeWidth = 3
					};

					// The frame is 5 units larger than the graph on each side, so it stays clear
					// of the graph's edges. Its Left and Right also bound every trace table.
					page.DrawRect(rectDetailed,boxPaint);
					//=====================
					//DRAW GRAPH Here     
					//=====================
					detailGraph.RenderPDF(page, graphWidth, (int)detailGraphTopLeftX, (int)graphyPos);


					//===================================
					//logical for tables
					//===================================
					using SKPaint bgColor = new SKPaint();
					bgColor.Color = SKColors.LightGray;
					bgColor.IsAntialias = true;
					bgColor.Style = SKPaintStyle.Fill;

					// Skip past the graph plus 100, then another 50, before the first table.
					currentYPos += detailGraphHeight + 100;

					// Table text sizes are set once here and kept for every trace and page,
					// including the footer, which uses traceDetailsPaint.
					textPaint.TextSize = 30;
					traceDetailsPaint.TextSize = 35;
					traceDetailsBoldPaint.TextSize = 35;
					traceNamePaint.TextSize = 45;

					traceLeftMargin = detailGraphTopLeftX + 35;
					currentYPos += 50;

					// A trace whose estimated height would cross Y 2800 starts on a fresh page.
					// This is only an estimate, so drawTrace also breaks inside its event table
					// when needed.
					foreach (TdrTrace trace in TraceManager.Current.Traces) {
						//==============================
						//CHECK whether table can fit into page or not
						//if not, create new page
						//==============================
						if ((currentYPos + trace.GetEstimatedHeight()) > (height - topMargin)) {
							// The counter is bumped before the footer so the footer prints this
							// page's number.
							totalPage++;
							drawFooter(page);
							document.EndPage();
							page = document.BeginPage(width, height);
							logoLeftMargin = leftMargin;
							logoRightMargin = detailGraphRightX - 65;
							DrawHeader(page);
							currentYPos = topMargin;

						}

						currentXPos = width / 2;
						// page is passed by reference because drawTrace may end the page and begin
						// others; the loop then continues on the last one.
						drawTrace(document, ref page, trace, ref currentXPos, ref currentYPos, rectDetailed);
						currentYPos += 30;
					}

					// Footer for the last page, which is ended after the loop.
					totalPage++;
					drawFooter(page);


					// Finish page
					document.EndPage();
					// Reset so the next report numbers its pages from 1 again.
					totalPage = 0;

					// Finish document
					document.Close();
				}
			}
		}

		/// <summary>
		/// Draws the footer at Y 2910, 110 below the page-break line. Footer notes start at the
		/// left logo margin, wrapped to 1611 (2150 / 4 * 3 with integer division: 537 * 3). The
		/// page label is right-aligned on logoRightMargin. Both calls share currentYPos, so the
		/// label lands on the baseline of the last footer-note line. Passing logoLeftMargin by
		/// reference moves it to the end of that line; every new page resets it before use.
		/// </summary>
		static void drawFooter(SKCanvas page)
		{
			float currentYPos = (height - topMargin) + 110;
			DrawText(page, traceDetailsPaint, ProjectManager.Current.Project.FooterNotes, ref logoLeftMargin, ref currentYPos, graphWidth / 4 * 3, true, HAlign.RightOfPos, VAlign.BelowPos);
			DrawText(page, appNamePaint, "Page : " + totalPage.ToString(), ref logoRightMargin, ref currentYPos, 0, false, HAlign.LeftOfPos, VAlign.BelowPos);
		}

		/// <summary>
		/// Draws one trace table starting at currentYPos and leaves currentYPos at the table's
		/// bottom border; rect supplies only the left and right edges. The table has a titled
		/// strip, then a row with name, model, serial number and date. A three-column row follows
		/// (app version, cable name and Vp, and notes), split by vertical lines. Last comes an
		/// event table that can continue over new pages.
		/// </summary>
		static void drawTrace(SKDocument document, ref SKCanvas page, TdrTrace trace,
								ref float currentXPos, ref float currentYPos, SKRect rect) {
			
			currentYPos += 5;
			DrawText(page, traceNamePaint, AppResources.Traces, ref currentXPos,
						ref currentYPos, graphWidth, false, HAlign.CenterOnPos, VAlign.BelowPos, 1f);

			// Top rule under the heading; startpoint records it as the place where the side
			// borders begin.
			page.DrawLine(rect.Left,currentYPos+ 10,rect.Right,currentYPos+10,boxPaint);

			float startpoint = currentYPos + 10;

			// 255, subtracted from the event-table column positions.
			float blankArea = width * 1 / 10;

			currentYPos += 10;
			currentXPos = traceLeftMargin;
			//draw trace Name
			currentYPos += 50;
			DrawText(page, traceNamePaint, trace.FileName, ref currentXPos, ref currentYPos, 0);

			//=========================
			//Draw Device information
			//========================
			float xPos = ((width / 15) * 9) + 70;
			currentXPos = xPos;

			currentXPos = traceLeftMargin;

			currentYPos += 70;
			DrawText(page, traceDetailsBoldPaint, AppResources.Model + ": ", ref currentXPos, ref currentYPos, 0);
			currentXPos += 5;

			// A missing model is filled in on the trace object itself, not just in the printed
			// text.
			if (string.IsNullOrWhiteSpace(trace.Device.Model)) {
                trace.Device.Model = DummyData.GetModelName( trace.Device.IsCs220);
			}
			

			DrawText(page, traceDetailsPaint, trace.Device.Model, ref currentXPos, ref currentYPos, 0);


			//draw Serial number
			xPos = ((width / 15) * 5) + 70;
			currentXPos = xPos;


			// Each label and value share a baseline, because single-line DrawText calls with no
			// linefeeds leave currentYPos unchanged and only move X.
			DrawText(page, traceDetailsBoldPaint, AppResources.SerialNumber + ": ", ref currentXPos, ref currentYPos, 0);

			
            //Value of Srnumber

            currentXPos += 10;
			DrawText(page, traceDetailsPaint, trace.Device.SerialNumber, ref currentXPos, ref currentYPos, 0);

			//Value of Date
			string testDate = trace.Date;
			// Parsed with the current culture; text that can't be parsed is printed as stored.
			if (DateTime.TryParse(trace.Date, out DateTime tempTs)) {
				testDate = tempTs.ToString("dd MMMM yyyy HH:mm:ss");
			}

			//draw TEST DATE            
			xPos = ((width / 15) * 9) + 70;
			currentXPos = xPos;            
			DrawText(page, traceDetailsBoldPaint, AppResources.TestDate + ": ", ref currentXPos, ref currentYPos, 0);



			xPos = ((width / 15) * 10) + 80;
			currentXPos = xPos;
			DrawText(page, traceDetailsPaint, testDate, ref currentXPos, ref currentYPos, 0);



			currentYPos += 50;
			page.DrawLine(rect.Left, currentYPos, rect.Right, currentYPos, boxPaint);


			//==================VERTICAL LINE 2 drawing========
			float vline_2 = currentYPos + 30;
			currentYPos += 50;
			currentXPos = traceLeftMargin;
			DrawText(page, traceDetailsBoldPaint, AppResources.Device + ":   ", ref currentXPos, ref currentYPos, 0);

			xPos = ((width / 15) * 5) + 70;
			currentXPos = xPos;
			DrawText(page, traceDetailsBoldPaint, AppResources.Cable + ":   ", ref currentXPos, ref currentYPos, 0);

			xPos = ((width / 15) * 9) + 70;
			currentXPos = xPos;
			DrawText(page, traceDetailsBoldPaint, AppResources.Notes + ":   ", ref currentXPos, ref currentYPos, 0);


			currentYPos += 50;
			//==================VERTICAL LINE 2 drawing end========
			float startpointTrace = currentYPos;

			//APP
			currentXPos = traceLeftMargin;
			// The app label gets one linefeed after it. Y is then reset to startpointTrace so the
			// version shares the label's baseline, 80 to the right.
			DrawText(page, traceDetailsPaint, AppResources.App + ": ", ref currentXPos, ref currentYPos, 0, false, HAlign.RightOfPos, VAlign.BelowPos, 0, 1f);


			currentYPos = startpointTrace;

			currentXPos = traceLeftMargin+ 80;
			DrawText(page, traceDetailsPaint, trace.Device.Version.App, ref currentXPos, ref currentYPos, 0, false, HAlign.RightOfPos, VAlign.BelowPos, 0, 1f);



			//DEVICE

			xPos = ((width / 15) * 5) + 70;
			currentXPos = xPos;

			currentYPos = startpointTrace;
			// The name label is wrapped at 358 (2150 / 6). The cable name at 268 (2150 / 8) uses
			// the cable-name rule in WordWrap, which cuts a name with no spaces into 28-character
			// lines.
			DrawText(page, traceDetailsPaint, AppResources.Name +": ", ref currentXPos, ref currentYPos, graphWidth/6);

			xPos = ((width / 15) * 5) + 180;
			currentXPos = xPos;
			DrawText(page, traceDetailsPaint, trace.Cable.Name, ref currentXPos, ref currentYPos, graphWidth/8, false, HAlign.RightOfPos, VAlign.BelowPos, 0, 0, false, true);

			xPos = ((width / 15) * 5) + 70;
			currentXPos = xPos;

			// Vp goes one line below the cable name's last line, so a longer name pushes Vp down.
			DrawText(page, traceDetailsPaint, AppResources.Vp + ": ", ref currentXPos, ref currentYPos, 0, false, HAlign.RightOfPos, VAlign.BelowPos, 1);


			//add width len         
			xPos = ((width / 15) * 5) + 180;
			currentXPos = xPos;
			DrawText(page, traceDetailsPaint, TraceUtil.FormatVp(trace.Cable.Vp) + " " + AppResources.Decimal, ref currentXPos, ref currentYPos, 0);


			// Bottom of the middle column, compared with the notes column below to find where the
			// row ends.
			float currentYPosCable = currentYPos;



			xPos = ((width / 15) * 9) + 70;
			currentXPos = xPos;
			currentYPos = startpointTrace;
			// Notes are given a width of 716 (2150 / 3), but the trace-note rule in WordWrap
			// breaks them every 35 characters rather than by measured width.
			DrawText(page, traceDetailsPaint, trace.Trace.Notes, ref currentXPos, ref currentYPos, graphWidth / 3, true, HAlign.RightOfPos, VAlign.BelowPos,0,0, true);

			// The row ends at the taller of the notes and cable columns; the app column is not
			// compared.
			if (currentYPosCable> currentYPos) {
				currentYPos = currentYPosCable;
			}
			

			//draw vertical line
			page.DrawLine((width / 15) * 5,vline_2,(width / 15) * 5,currentYPos,boxPaint);
			page.DrawLine((width / 15) * 9, vline_2, (width / 15) * 9, currentYPos, boxPaint);


			currentYPos += 50;
			page.DrawLine(rect.Left, currentYPos, rect.Right, currentYPos, boxPaint);



			//Event table
			xPos = (((width / 15) * 8));
			currentXPos = xPos;

			currentXPos = traceLeftMargin;
			currentYPos += 50;


			// Here, and again before the column headings, a position past 2800 closes the current
			// table section. The table then continues 0.1 line below the top margin of a new page.
			float pageheight = height - topMargin;
			if (currentYPos > pageheight)
			{
                CreateNewPage(ref page, rect, startpoint, currentYPos, document);
                startpoint = topMargin;
                currentYPos = topMargin;
				currentYPos += (traceDetailsPaint.FontSpacing * 0.1f);
			}

			DrawText(page, traceDetailsBoldPaint, AppResources.Events + ":", ref currentXPos, ref currentYPos, 0, false, HAlign.RightOfPos, VAlign.BelowPos, 1);

			currentYPos += 50;
			if (currentYPos > pageheight)
			{
                CreateNewPage(ref page, rect, startpoint, currentYPos, document);
                startpoint = topMargin;
                currentYPos = topMargin;
				currentYPos += (traceDetailsPaint.FontSpacing * 0.1f);
			}

			currentXPos = traceLeftMargin;
			DrawText(page, traceDetailsBoldPaint, AppResources.Name, ref currentXPos, ref currentYPos, 0, false, HAlign.RightOfPos, VAlign.BelowPos, 1);

			// Event columns: name at 235, location at 1530 - 255 = 1275, return loss at 2040 - 255
			// = 1785, and dB at 2550 - 255 - 70 = 2225.
			currentXPos = ((width / 5) * 3) - blankArea;
			DrawText(page, traceDetailsBoldPaint, AppResources.Location, ref currentXPos, ref currentYPos, 0);

			currentXPos = ((width / 5) * 4) - blankArea;
			DrawText(page, traceDetailsBoldPaint, AppResources.ReturnLoss, ref currentXPos, ref currentYPos, 0);

			currentXPos = width - blankArea - 70;
			DrawText(page, traceDetailsBoldPaint, AppResources.dB, ref currentXPos, ref currentYPos, 0);

			// Rule 6 units under the headings' baseline.
			page.DrawLine(rect.Left, currentYPos + 6, rect.Right, currentYPos + 6, boxPaint);


			// Each row advances 1.3 lines: 0.2 here, 1 from the name's linefeed and 0.1 after.
			// Only the name call carries that linefeed, so the other columns reuse its baseline
			// and must be drawn after it.
			foreach (TraceEvent te in trace.Trace.Events) {
				// The row separator is drawn relative to where the row began, or to the top of the
				// new page when the row starts one.
				float yPositionAfterRow = currentYPos;

				currentYPos += traceDetailsPaint.FontSpacing * 0.2f;

				// If the row would start past 2800, the table continues on a new page.
				// yPositionAfterRow is then set so the row's separator lands at the new row top,
				// 0.1 line below the top margin.
				if (currentYPos > height - topMargin)
				{
                    CreateNewPage(ref page, rect, startpoint, currentYPos, document);

                    startpoint = topMargin;
					currentYPos = topMargin;
					currentYPos += (traceDetailsPaint.FontSpacing * 0.1f);
					yPositionAfterRow = currentYPos - (traceDetailsPaint.FontSpacing * 0.2f);

				}

				currentXPos = traceLeftMargin;
				DrawText(page, traceDetailsPaint, te.Name, ref currentXPos, ref currentYPos, 0, false, HAlign.RightOfPos, VAlign.BelowPos, 1);

				currentXPos = ((width / 5) * 3) - blankArea;
				DrawText(page, traceDetailsPaint, TraceUtil.GetEventUnitString(trace, te.TimeToEventAdjusted), ref currentXPos, ref currentYPos, 0);

				currentXPos = ((width / 5) * 4) - blankArea;
				DrawText(page, traceDetailsPaint, te.ReturnLoss.ToString("0.00"), ref currentXPos, ref currentYPos, 0);
				// Only user-defined events get a dB value; the column stays blank for the others.
				if (te.IsUserDefined) {
					currentXPos = width - blankArea - 70;
					DrawText(page, traceDetailsPaint, te.Db.ToString("0"), ref currentXPos, ref currentYPos, 0);
				}


				currentYPos += (traceDetailsPaint.FontSpacing * 0.1f);

				// The separator is drawn 0.2 line below where the row began, which places it above
				// the row's text.
				page.DrawLine(rect.Left, (yPositionAfterRow + (traceDetailsPaint.FontSpacing * 0.2f)), rect.Right, (yPositionAfterRow + (traceDetailsPaint.FontSpacing * 0.2f)), boxPaintLight);
			}

			// One line of space below the last row before the bottom border.
			currentYPos += traceNamePaint.FontSpacing;

			// Side borders run from startpoint, which is either the heading rule or the top margin
			// of the latest continuation page.
			page.DrawLine(rect.Left, startpoint, rect.Left, currentYPos + 5, boxPaint);
			page.DrawLine(rect.Right, startpoint, rect.Right, currentYPos + 5, boxPaint);
			page.DrawLine(rect.Left, currentYPos +5, rect.Right, currentYPos+5, boxPaint);

			maxLine = 0;
		}

		/// <summary>
		/// Draws text that may wrap into several lines and updates xpos and ypos by reference. ypos
		/// ends on the last line's baseline plus linefeedsAfter lines. xpos ends at the right end
		/// of the last line; with LeftOfPos that equals the starting X, so xpos is unchanged. Null
		/// text draws nothing and leaves both positions as they were.
		/// </summary>
		private static void DrawText(
			SKCanvas canvas,
			SKPaint paint,
			string text,
			ref float xpos,
			ref float ypos,
			float width,
			bool fill = false,
			HAlign hAlign = HAlign.RightOfPos,
			VAlign vAlign = VAlign.BelowPos,
			float linefeedsBefore = 0,
			float linefeedsAfter = 0,
			bool isTraceNote = false,
			bool isCableName = false) {
			if (text != null) {

				text = WordWrap(paint, text, width, fill,isTraceNote,isCableName);
				text = text.Replace("\n", "\r");
				string[] lines = text.Split('\r');

				if (maxLine < lines.Length) {
					maxLine = lines.Length;
				}
				float x = xpos;
				bool first = true;
				foreach (string line in lines) {

					x = xpos;

					if (first) {
						// linefeedsBefore is applied once, before the first line. With AbovePos
						// the block is lifted by (lines - 1) line spacings, so a three-line block
						// ends with its last line at the original Y.
						ypos += (paint.FontSpacing * linefeedsBefore);
						if (vAlign == VAlign.AbovePos) {
							ypos -= (paint.FontSpacing * (lines.Length - 1));
						}
						first = false;
					} else {
						ypos += paint.FontSpacing;
					}

					// Each line is aligned on its own measured width from the same starting X.
					float len = paint.MeasureText(line);
					switch (hAlign) {
						case HAlign.CenterOnPos:
							x -= len / 2;
							break;
						case HAlign.LeftOfPos:
							x -= len;
							break;
						case HAlign.RightOfPos:
							break;
						default:
							break;
					}
					canvas.DrawText(line, x, ypos, paint);
					x += len;
				}
				xpos = x;
				ypos += (paint.FontSpacing * linefeedsAfter);
			}
		}

        /// <summary>
        /// Returns the text with \n where lines break; a width of 0 means no wrapping, and only the
        /// trimmed text comes back. Trace notes, and cable names with no spaces, are cut by
        /// character count instead of measured width. Everything else is wrapped word by word so
        /// each line measures at most width. The exception is a single word wider than width, which
        /// keeps a line to itself.
        /// </summary>
        private static string WordWrap(SKPaint paint, string text, float width,
						bool fill,bool isTraceNote = false,bool isCableName = false) {

			text = text.Trim();
			if (width == 0) {
				return text;
			}
			string outputText = string.Empty;
			if (text != null) {

				if (fill) {
					text = text.Replace("\n", " ");
					text = text.Replace("\r", " ");
				}

                // A note with no spaces first gets a space after every 35 characters.
                if (!(text.Contains(" ")) & isTraceNote)
                {
                    text = System.Text.RegularExpressions.Regex.Replace(text, @".{35}", "$0 ");
                }
                else if (!(text.Contains(" ")) & isCableName)
                {
                    // A cable name with no spaces gets a space, then a line break, after each 28
                    // characters and returns here. A name that has spaces falls through to the
                    // measured wrap.
                    text = System.Text.RegularExpressions.Regex.Replace(text, @".{28}", "$0 ");
                    return System.Text.RegularExpressions.Regex.Replace(text, @"(.{28})", "$1\n");
                }


				if (isTraceNote)
                {
                    // Every trace note is returned with a line break after each run of 35
                    // characters. '.' does not match \n, so the count restarts after existing
                    // breaks.
                    return System.Text.RegularExpressions.Regex.Replace(text, @"(.{35})", "$1\n");
                }

				// Words are split on spaces, then each word is split on \r and \n. A fragment that
				// follows a line break always starts a new line, and empty fragments are skipped.
				string[] words = text.Split(" ".ToCharArray());
				string lineSoFar = string.Empty;
				bool firstWord = true;
				foreach (string word in words) {
					string[] crlfSplit = word.Split("\r\n".ToCharArray());
					bool firstSplit = true;
					foreach (string split in crlfSplit) {
						if (split.Length > 0) {
							if (firstSplit) {
								string withNextWord = lineSoFar + (firstWord ? string.Empty : " ") + split;
								firstSplit = false;
								// Example: with width 300, if "alpha beta" measures 280, beta
								// joins the line. If adding "gamma" measures 360, "alpha beta" is
								// emitted and "gamma" starts the next line.
								float l = paint.MeasureText(withNextWord);
								if (l <= width) {
									lineSoFar = withNextWord;
								} else {
									outputText += lineSoFar + "\n";
									lineSoFar = split;
								}
							} else {
								outputText += lineSoFar + "\n";
								lineSoFar = split;
							}
						}
						firstSplit = false;
					}
					firstWord = false;
				}
				// The last line is appended without a trailing break.
				outputText += lineSoFar;
			}

			return outputText;
		}

        /// <summary>
        /// Draws the logo at (logoLeftMargin, 20), then two centred lines of text and a red-to-blue
        /// gradient rule at Y 150. It subtracts from logoRightMargin, and DrawText moves that
        /// margin to each line's right end. Callers must therefore reset both logo margins before
        /// every call. The final value is where the footer right-aligns the page label.
        /// </summary>
        private static void DrawHeader(SKCanvas page) {

            float currentYPos = 20;

            SKBitmap bitmap = LoadBitmapResource(typeof(PDFUtil), "TRM.Resources.Images.tempoLogo.png");           

            page.DrawBitmap(bitmap, logoLeftMargin, currentYPos);
            bitmap.Dispose();

			currentYPos += 40;
			// The app name is centred 100 left of the right margin; after it is drawn,
			// logoRightMargin sits at the name's right end.
			logoRightMargin -= 100;

			
			appNamePaint.TextSize = 35;
			appNamePaint.Typeface = SKTypeface.FromFamilyName(fontFamily, SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
			DrawText(page, appNamePaint, "Tempo Report Writer", ref logoRightMargin, ref currentYPos, 0, false, HAlign.CenterOnPos, VAlign.BelowPos);
			// The typeface is set back to regular, which the second line and the footer page label
			// then use.
			appNamePaint.Typeface = SKTypeface.FromFamilyName(fontFamily, SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
			currentYPos += 35;

			// The point 180 left of the app name's right end is the centre of the second line.
			// After that line is drawn, logoRightMargin is its right end, where the rule stops.
			logoRightMargin -= 180;
			appNamePaint.TextSize = 30;
			DrawText(page, appNamePaint, "www.reportwriter.example", ref logoRightMargin, ref currentYPos, 0, false, HAlign.CenterOnPos, VAlign.BelowPos);

			currentYPos += 55;
			using SKPaint paintLogoLine = new SKPaint {
				Color = SKColors.Black,
				IsAntialias = true,
				Style = SKPaintStyle.Stroke,
				StrokeWidth = 5
			};
			paintLogoLine.Shader = SKShader.CreateLinearGradient(new SKPoint(logoLeftMargin, currentYPos), new SKPoint(logoRightMargin, currentYPos), new SKColor[] { SKColors.Red, SKColors.Blue }, new float[] { 0F, 1F }, SKShaderTileMode.Repeat);
			page.DrawLine(logoLeftMargin, currentYPos, logoRightMargin, currentYPos, paintLogoLine);

		}

		/// <summary>
		/// Decodes an embedded resource from the assembly that defines type. The resource stream is
		/// closed after decoding, and the caller owns and disposes the returned bitmap.
		/// </summary>
		public static SKBitmap LoadBitmapResource(Type type, string resourceID) {
			Assembly assembly = type.GetTypeInfo().Assembly;
			using (Stream stream = assembly.GetManifestResourceStream(resourceID)) {
				return SKBitmap.Decode(stream);
			}
		}

		/// <summary>
		/// Closes the current page in the middle of a table. It draws the side borders from
		/// startPoint to 5 below currentYPos, numbers and draws the footer, and ends the page. It
		/// then begins the next page and redraws its header. Callers must reset their start point
		/// and Y to topMargin afterwards.
		/// </summary>
		private static void CreateNewPage(ref SKCanvas page, SKRect rect,float startPoint,float currentYPos,SKDocument document) {
			page.DrawLine(rect.Left, startPoint, rect.Left, currentYPos + 5, boxPaint);
			page.DrawLine(rect.Right, startPoint, rect.Right, currentYPos + 5, boxPaint);

			totalPage++;
			drawFooter(page);
			document.EndPage();
			page = document.BeginPage(width, height);
			// Same right edge as detailGraphRightX in GetPDF: 2350.
			float detailGraphRightX = width / 2 + graphWidth / 2;

			logoLeftMargin = leftMargin;
			logoRightMargin = detailGraphRightX - 65;
			DrawHeader(page);
		}
	}
}
