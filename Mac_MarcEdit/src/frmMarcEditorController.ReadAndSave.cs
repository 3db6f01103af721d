using System;

using Foundation;
using AppKit;
using System.Collections;
using System.IO;
using System.Timers;
using System.Text;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

namespace Mac_MarcEdit
{
    public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost
	{
        #region File I/O
        private void ReadRichTextStream(NSTextView objRich, string sfilename)
		{
			// Resets the right-to-left flag and preview state for every load, so nothing carries
			// over from a previous file.
			helpers clsH = new helpers();
			pbHasRight2Left = false;
			IsPreview = false;
			string extension = sfilename.ToLower();
			objRich.Value = "";

			int codePage = 1252;
			// Mnemonic, temp and XML files use the chosen encoding, with UTF-8 when none is set.
			// .bmrk and .txt files use code page 1252, and any other extension uses UTF-8.
			if (extension.EndsWith(".mrk") || extension.EndsWith(".mrk8") || extension.EndsWith(".tmp") || extension.EndsWith(".xml"))
			{
				if ((pEncoding == null) || (pEncoding.CodePage == CP_UTF8))
				{
					codePage = CP_UTF8;
				}
				else
				{
					codePage = pEncoding.CodePage;
				}
			}
			else if ((extension.EndsWith(".bmrk")))
			{
				codePage = 1252;
			}
			else if (extension.EndsWith(".txt"))
			{
				codePage = 1252;
			}
			else
			{
				codePage = CP_UTF8;
			}

            long lLength = 0;
            FileStream checkUTF8 = new FileStream(sfilename, FileMode.Open, FileAccess.Read);
            checkUTF8.Seek(0, SeekOrigin.Begin);
            byte[] preamble = new byte[1];
            checkUTF8.Read(preamble, 0, 1);
            checkUTF8.Close();
            // When the first byte is 239 the file is handed to FilterBom before it is reopened.
            // The probe stream is closed first so the file is not held open while that happens.
            if (preamble[0] == 239)
            {
                clsH.FilterBom(sfilename);
            }

            FileStream chkfs = new FileStream(sfilename, FileMode.Open, FileAccess.Read, FileShare.Read);
            lLength = chkfs.Length;

            string sPreviewEnabled = "";
			cxmlini.GetSettings(clsH.XMLPath(), "settings", "usePreview", "no", ref sPreviewEnabled);

			sPreviewEnabled = sPreviewEnabled.ToLower();
			// Any value other than "yes" or "no" turns preview on.
			switch (sPreviewEnabled)
			{
				case "yes":
					IsPreview = true;
					break;
				case "no":
					IsPreview = false;
					break;
				default:
					IsPreview = true;
					break;
			}

			string usePreviewSize = "";
			cxmlini.GetSettings(clsH.XMLPath(), "settings", "usePreviewSize", clsGlobal.PREVIEW_BUFFER_SIZE.ToString(), ref usePreviewSize);

			//Determine the MaxPage
			string sRecords = clsGlobal.RECORDS_PER_PAGE;
			lbTotalPages.StringValue = sRecords;

			if (!clsH.IsNumeric(usePreviewSize, ""))
			{
				usePreviewSize = clsGlobal.PREVIEW_BUFFER_SIZE.ToString();
			}

			// The whole file is loaded when preview is off, when LoadOverride is set, or when the
			// file is no larger than the preview size. Otherwise only the first block is shown.
			if (!IsPreview || LoadOverride || lLength <= Convert.ToInt32(usePreviewSize))
			{
				IsPreview = false;

				try
				{
					int buffer = 1024 * 1024;
					Encoding file_encoding = Encoding.GetEncoding(codePage);
					//If this is a mnemonic file, then we need to determine the RecordCount
					if (clsH.IsMnemonicFile(sfilename))
					{
						// Records and page offsets are counted only when MaxPage is not yet known.
						// A later page load reuses the stored TotalRecords and File_Positions.
						if (MaxPage <= 0)
						{
							TotalRecords = RecordCount(sfilename, true, Convert.ToInt32(sRecords), file_encoding);
							SetMaxPage(Convert.ToInt32(sRecords), TotalRecords);
						}
						else
						{
							SetMaxPage(Convert.ToInt32(sRecords), TotalRecords);
						}
						StringBuilder strLoad = new StringBuilder();
						StreamReader sr = new StreamReader(chkfs, file_encoding);
						if (MaxPage <= 1)
						{
							// Right-to-left marking is applied only when the reader's encoding is
							// Encoding.UTF8, so files read in other code pages are shown as
							// decoded.
							if (sr.CurrentEncoding == Encoding.UTF8)
							{
								objRich.Value = Right2Left(sr.ReadToEnd());
							}
							else
							{
								objRich.Value = sr.ReadToEnd();
							}
							File_Positions = new ArrayList();
						}
						else
						{
							old_start_position = sr.BaseStream.Position;
							int rPerPage = Convert.ToInt32(sRecords);

							Page_Positions page_positions = new Page_Positions();

							// CurrentPage indexes File_Positions, so the table must already hold
							// an entry for that page. The slice from start_position to
							// end_position is decoded as one block.
							page_positions = (Page_Positions)File_Positions[Convert.ToInt32(CurrentPage)];
							sr.BaseStream.Seek(page_positions.start_position, SeekOrigin.Begin);
							sr.BaseStream.Position = page_positions.start_position;
							var bytes = new byte[(page_positions.end_position - page_positions.start_position)];
							int bytesRead = sr.BaseStream.Read(bytes, 0, bytes.Length);
							var tmpData = sr.CurrentEncoding.GetString(bytes, 0, bytesRead);

							if (sr.CurrentEncoding == Encoding.UTF8)
							{
								objRich.Value = Right2Left(tmpData);
							}
							else
							{
								objRich.Value = tmpData;
							}
						}
					}
					else
					{
						int i = 0;
						File_Positions = new ArrayList();
						Decoder block_decoder = Encoding.GetEncoding(codePage).GetDecoder();
						while (chkfs.Position != chkfs.Length)
						{
							byte[] cBuffer01 = new byte[buffer];
							string conData = "";
							int bytesRead = chkfs.Read(cBuffer01, 0, buffer);
							if (bytesRead > 0)
							{
								// Each 1 MiB block is passed through one decoder, so a multibyte
								// character that spans two blocks is decoded whole.
								char[] cChars = new char[block_decoder.GetCharCount(cBuffer01, 0, bytesRead)];
								int charCount = block_decoder.GetChars(cBuffer01, 0, bytesRead, cChars, 0);
								conData = new string(cChars, 0, charCount);
								objRich.Value += conData;

								if (i >= 4)
								{
									i = 0;
								}
								else
								{
									i++;
								}
							}
						}
					}
				}
				catch (Exception)
				{
					// If loading fails, the file is read again from the start using the load code
					// page.
					StreamReader sr;
					chkfs.Seek(0, SeekOrigin.Begin);
					sr = new StreamReader(chkfs, Encoding.GetEncoding(codePage));
					objRich.Value = sr.ReadToEnd();
					sr.Close();
				}

				chkfs.Close();
			}
			else
			{
				/* Here we read the file using the visible textbox buffer
         The richtextbox max value runs around 35k - but since utf-8 data will
         basically double the raw data, we'll cap the characters read at around
         15k max so we don't try to load too much data */
				if (File_Positions.Count > 0)
				{
					File_Positions.Clear();
				}
				StringBuilder s = new StringBuilder();
				char[] cBuffer = new char[Convert.ToInt32(usePreviewSize)];
				StreamReader sr = new StreamReader(chkfs, pEncoding);
				// Reads at most one character less than the preview size. The unused last slot
				// stays '\0' and is still appended to the text.
				sr.ReadBlock(cBuffer, 0, cBuffer.Length - 1);
				objRich.Value = s.Append(cBuffer).ToString();
				IsPreview = true;
				sr.Close();
				chkfs.Close();
			}
		}
		private void WriteRichTextStream(NSTextView objRich, string sfilename)
		{
			WriteRichTextStream(objRich, sfilename, true);
		}
		private void WriteRichTextStream(NSTextView objRich, string sfilename, bool ClearMod)
		{
			helpers clsH = new helpers();
			string extension = sfilename.ToLower();
			if (extension.EndsWith(".mrk") || extension.EndsWith(".mrk8") || extension.EndsWith(".tmp") || extension.EndsWith(".xml"))
			{
				// A missing or UTF-8 encoding is replaced with UTF-8 that writes no byte-order
				// mark.
				if ((pEncoding == null) || (pEncoding.CodePage == CP_UTF8))
				{
					pEncoding = new UTF8Encoding(false);
				}
				else if (pEncoding == null)
				{
					pEncoding = new UTF8Encoding(false);
				}
				else
				{
					int tmpint = pEncoding.CodePage;
				}
			}
			else if (extension.EndsWith(".bmrk"))
			{
			}
			else if (extension.EndsWith(".txt"))
			{
			}

			// Outside preview mode the editor text is the whole file, so it is written over the
			// target.
			if (!IsPreview || LoadOverride)
			{
				FileStream fs = new FileStream(sfilename, FileMode.Create, FileAccess.Write, FileShare.Write);
				try
				{
					StringBuilder oData = new StringBuilder(objRich.Value.Length);
					StreamWriter stW = new StreamWriter(fs, pEncoding);
					oData.Append(objRich.Value);

					// The marks added on load are removed before writing, so they never reach the
					// saved file; marks the file held are kept. This happens only when a mark was
					// added.
					if (pbHasRight2Left)
					{
						oData = new StringBuilder(Right2Left(oData.ToString(), true));
					}

					stW.Write(oData.ToString());
					stW.Close();
				}
				catch (Exception)
				{
					StreamWriter stW = new StreamWriter(fs, pEncoding);
					stW.Write(objRich.Value);
					stW.Close();
				}

				fs.Close();

				// Once the full text is saved, the page-edit mod file is out of date, so it is
				// removed. Failures to delete are ignored.
				if (ClearMod)
				{
					if (gModFile != "")
					{
						try
						{
							if (File.Exists(gModFile))
							{
								File.Delete(gModFile);
								gModFile = "";
							}
						}
						catch
						{
						}
					}
				}
			}
			else
			{
				string sUsePreviewSize = "";
				string tempFile = "";
				// In preview mode with edits, the file is rebuilt by copying the mod file, or a
				// temp copy of the loaded file, in BUFFER_SIZE character blocks. The preview text
				// itself is not written here.
				if (txt_change)
				{
					if (gModFile != "")
					{
						tempFile = gModFile;
					}
					else
					{
						tempFile = clsH.GenerateTempFile();
						if (File.Exists(Loaded_File))
						{
							File.Copy(Loaded_File, tempFile, true);                            
						}
					}

					UTF8Encoding utf8 = new UTF8Encoding(false);
					StreamWriter sw = new StreamWriter(sfilename, false, pEncoding);
					StreamReader sr = new StreamReader(tempFile, pEncoding);
					cxmlini.GetSettings(clsH.XMLPath(), "settings", "usePreviewSize", clsGlobal.PREVIEW_BUFFER_SIZE.ToString(), ref sUsePreviewSize);

					if (!clsH.IsNumeric(sUsePreviewSize, ""))
					{
						sUsePreviewSize = clsGlobal.PREVIEW_BUFFER_SIZE.ToString();
					}

					sr.BaseStream.Seek(0, SeekOrigin.Begin);
					char[] cBuffer = new char[clsGlobal.BUFFER_SIZE];
					char[] fillBuffer = new char[1];

					int j = 1;

					while (sr.Peek() > -1)
					{
						int iread;
						iread = sr.ReadBlock(cBuffer, 0, clsGlobal.BUFFER_SIZE);
						sw.Write(cBuffer, 0, iread);

						if (j % 50 == 0)
						{
							j = 1;
						}
						j++;
					}
				    

					sr.Close();
					sw.Close();
				}
				else
				{
					// With no edits, a pending mod file replaces the target only when ClearMod is
					// set. Otherwise the loaded file is copied when the target is a different
					// path.
					if (gModFile != "" && File.Exists(gModFile))
					{
						if (ClearMod)
						{
							if (File.Exists(sfilename))
							{
								File.Delete(sfilename);
							}
							File.Move(gModFile, sfilename);
						}
					}
					else
					{
						if (Loaded_File != sfilename)
						{
							File.Copy(Loaded_File, sfilename, true);
						}
					}
				}
			}
		}
		#endregion

		#region Record Counting
		//array of byte places the delimitor on the file
		private long RecordCount(string source, bool isFileName, long lrecsperpage, Encoding read_encoding)
		{
			helpers clsH = new helpers();
			if (source != null)
			{
				string sLineOffset = "";

				byte[] bArray = new byte[2];
				string imOffset = "";
				string tmp = "";
				long currentOffset = 0;
				long offset = 0;

				File_Positions.Clear();
				Page_Table.Clear();
				string buffer = source;

				long records = 0;
				if (isFileName)
				{
					string enhanced_loading;
					enhanced_loading = "";

					cxmlini.GetSettings(clsH.XMLPath(), "settings", "marceditor_enhanced_loading", "1", ref enhanced_loading);

					int nLinefeed = DetermineNewLine(source, out sLineOffset);
					long iRecordOffset = 0;

					FileStream FS = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read);
					StreamReader TR = new StreamReader(source, read_encoding);
					BinaryReader BR = new BinaryReader(FS);
					Page_Positions Page = new Page_Positions(-1, -1);

					// The whole-file fast path is only taken under this size limit and when
					// enhanced loading is "1"; larger files are walked line by line through the
					// reader so that the whole text is never held in memory at once.
					if (FS.Length <= 57671680 && enhanced_loading == "1")
					{
						string[] lines = File.ReadAllLines(source, read_encoding);

						int l = 0;
						for(int i =0; i< lines.Length; i++)
						{
							l++;
							buffer = lines[i];

							currentOffset = offset;
							// Byte offsets are rebuilt from the decoded line length in
							// read_encoding, the encoding the lines were decoded with.
							offset = offset + read_encoding.GetByteCount(buffer);

							// The two bytes after the line are read raw to see which line ending
							// really follows, because ReadAllLines and ReadLine drop the ending.
							BR.BaseStream.Seek(offset, SeekOrigin.Begin);
							bArray = BR.ReadBytes(2);
							imOffset = Encoding.GetEncoding(1252).GetString(bArray);

							if (nLinefeed == 2)
							{
								// With CRLF detected, a line that is not followed by "\r\n" is
								// taken to end in a single byte. For example, a 10-byte line at
								// offset 0 moves the offset to 11 instead of 12.
								if (imOffset != sLineOffset && sLineOffset.Length == 2)
								{
									offset += nLinefeed - 1;
								}
								else
								{
									offset += nLinefeed;
								}
							}
							else
							{
								// With a one-byte ending detected, a "\r\n" pair found here is
								// counted as two bytes. For example, a 10-byte line moves the
								// offset to 12.
								if (imOffset == "\r\n")
								{
									offset += nLinefeed + 1;
								}
								else
								{
									offset += nLinefeed;
								}
							}

							// A blank line closes a page only when a page is open and the record
							// count is a whole multiple of lrecsperpage. With 100 records per page, the
							// blank line after record 100 ends page 0.
							if (buffer.Trim().Length == 0 && Page.start_position > -1)
							{
								if ((records % lrecsperpage) == 0)
								{
									Page.end_position = offset;
									File_Positions.Add(Page);
									Page = new Page_Positions(-1, -1);
								}
								else if (l == lines.Length && Page.start_position > -1)
								{
									Page.end_position = offset;
									File_Positions.Add(Page);
									Page = new Page_Positions(-1, -1);
								}
							}
							else if (buffer.Trim().Length > 0 && l == lines.Length && (Page.start_position > -1))
							{
								Page.end_position = offset;
								File_Positions.Add(Page);
								Page = new Page_Positions(-1, -1);
							}
							else if ((buffer.Trim().Length == 0 && Page.start_position == -1))
							{
								//Ignore...
							}
							else if ((buffer.Substring(0, 4) == "=LDR"))
							{
								// A record starts only at an =LDR or =000 line that follows a
								// blank line or the start of the file, so the same tag inside a
								// record is not counted twice.
								if (tmp.Trim().Length == 0)
								{
									iRecordOffset = iRecordOffset + 1;

									if (Page.start_position == -1)
									{
										// A page starts at the first byte of the line that opens
										// its first record. currentOffset is taken before the
										// line's length is added.
										Page.start_position = currentOffset;
									}

									records = records + 1;
								}
							}
							else if ((buffer.Substring(0, 4) == "=000"))
							{
								if (tmp.Trim().Length == 0)
								{
									iRecordOffset = iRecordOffset + 1;

									if (Page.start_position == -1)
									{
										Page.start_position = currentOffset;
									}

									records = records + 1;
								}
							}

							tmp = buffer;
						}
					}
					else
					{
						while (TR.Peek() > -1)
						{
							currentOffset = offset;
							buffer = TR.ReadLine();

							offset += read_encoding.GetByteCount(buffer);

							//End of File test, if not, calculate linefeed
							if (offset != TR.BaseStream.Length)
							{

								BR.BaseStream.Seek(offset, SeekOrigin.Begin);
								bArray = BR.ReadBytes(2);
								imOffset = Encoding.GetEncoding(1252).GetString(bArray);

								//Just in case a non-standard linefeed is used, we calculate the linefeed on the image side.
								//This will work in Windows because Microsoft standardizes on using CRLF for a linefeed, but
								//that isn't true (it's CR in macOS or LF for UNIX/Linux).
								if (nLinefeed == 2)
								{
									if (imOffset != sLineOffset && sLineOffset.Length == 2)
									{
										offset += nLinefeed - 1;

										//Because we are reading by line, & the line feed count is less than the line feed, we need to discard the buffer info
										TR.DiscardBufferedData();
										TR.BaseStream.Seek(offset, SeekOrigin.Begin);
									}
									else
									{
										offset += nLinefeed;
									}
								}
								else
								{
									if (imOffset == "\r\n")
									{
										offset += nLinefeed + 1;
									}
									else
									{
										offset += nLinefeed;
									}
								}
							}

							if (buffer.Trim().Length == 0 && Page.start_position > -1)
							{
								if ((records % lrecsperpage) == 0)
								{
									Page.end_position = offset;
									File_Positions.Add(Page);
									Page = new Page_Positions(-1, -1);
								}
								else if (TR.Peek() == -1 && Page.start_position > -1)
								{
									Page.end_position = offset;
									File_Positions.Add(Page);
									Page = new Page_Positions(-1, -1);
								}
							}
							else if (buffer.Trim().Length > 0 && TR.Peek() == -1 && (Page.start_position > -1))
							{
								Page.end_position = offset;
								File_Positions.Add(Page);
								Page = new Page_Positions(-1, -1);
							}
							else if ((buffer.Trim().Length == 0 && Page.start_position == -1))
							{
								//Ignore...
							}
							else if ((buffer.Substring(0, 4) == "=LDR"))
							{
								if (tmp.Trim().Length == 0)
								{
									iRecordOffset = iRecordOffset + 1;

									if (Page.start_position == -1)
									{
										Page.start_position = currentOffset;
									}

									records = records + 1;
								}
							}
							else if ((buffer.Substring(0, 4) == "=000"))
							{
								if (tmp.Trim().Length == 0)
								{
									iRecordOffset = iRecordOffset + 1;

									if (Page.start_position == -1)
									{
										Page.start_position = currentOffset;
									}

									records = records + 1;
								}
							}

							tmp = buffer;
						}
					}

					TR.Close();
					BR.Close();
					FS.Close();
					return records;
				}
				else
				{
					// When a string is given instead of a file name, the count is the number of
					// "\n" plus one. An empty string therefore counts as 1.
					Regex regex = new Regex("\n", RegexOptions.Multiline);
					return (regex.Matches(buffer)).Count + 1;
				}
			}
			else
			{
				// A null source counts as no records.
				return 0;
			}
		}
		private int DetermineNewLine(string source, out string offset)
		{
			//Determine Linefeed
			FileStream FS = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read);
			byte[] bArray = new byte[8192];
			FS.Read(bArray, 0, bArray.Length);
			FS.Close();

			// Only the first 8192 bytes are probed, and CRLF is tested before the bare bytes
			// because a CRLF file also contains both single bytes. The return value is the ending
			// length in bytes, and 0 means no ending was seen.
			if ((IndexOf(bArray, new byte[] { 13, 10 }) > -1))
			{
				//Windows endline CRLF
				offset = "\r\n";
				return 2;
			}
			else if ((IndexOf(bArray, new byte[] { 10 }) > -1))
			{
				//Unix/Linux endline LF
				offset = "\n";
				return 1;
			}
			else if ((IndexOf(bArray, new byte[] { 13 }) > -1))
			{
				//Classic Mac endline CR
				offset = "\r";
				return 1;
			}
			else
			{
				//Couldn't determine linefeed
				offset = "";
				return 0;
			}
		}
		public static int IndexOf(byte[] arrayToSearchThrough, byte[] patternToFind)
		{
			if (patternToFind.Length > arrayToSearchThrough.Length)
				return -1;
			// The loop bound excludes the last possible start position, so a pattern sitting
			// exactly at the end of the array is not found. A one-byte pattern in the final byte
			// returns -1.
			for (int i = 0; i < arrayToSearchThrough.Length - patternToFind.Length; i++)
			{
				bool found = true;
				for (int j = 0; j < patternToFind.Length; j++)
				{
					if (arrayToSearchThrough[i + j] != patternToFind[j])
					{
						found = false;
						break;
					}
				}
				if (found)
				{
					return i;
				}
			}
			return -1;
		}
		#endregion
		private helpers.XMLTYPES GetXMLTypes(string sfilename)
		{
			string sHeader = "";
			StringBuilder sb = new StringBuilder();
			char[] cBuffer = new char[2048];
			FileStream fs = new FileStream(sfilename, FileMode.Open, FileAccess.Read);
			StreamReader sr = new StreamReader(fs, Encoding.GetEncoding(1252));
			sr.ReadBlock(cBuffer, 0, cBuffer.Length);
			sHeader = sb.Append(cBuffer).ToString();
			sr.Close();
			fs.Close();

			string sLower = sHeader.ToLower();
			if (sLower.IndexOf("http://www.loc.gov/mods/v3") > -1)
			{
				return helpers.XMLTYPES.mods3;
			}
			else if (sLower.IndexOf("http://www.loc.gov/marc21/slim") > -1)
			{
				return helpers.XMLTYPES.marc21xml;
			}
			else if (sLower.IndexOf("http://purl.org/dc") > -1)
			{
				return helpers.XMLTYPES.dc;
			}
			return helpers.XMLTYPES.none;
		}
		internal void StartTimer()
		{
			try
			{
				if (MyTimer != null)
				{
					MyTimer.Start();
				}
			}
			catch
			{
				try
				{
					if (MyTimer != null)
					{
						MyTimer.Dispose();
					}
				}
				catch
				{
				}
			}
		}
		internal void StopTimer()
		{
			try
			{
				if (MyTimer != null)
				{
					MyTimer.Stop();
				}
			}
			catch
			{
				try
				{
					if (MyTimer != null)
					{
						MyTimer.Dispose();
					}
				}
				catch
				{
				}
			}
		}

		//Inclusive code point ranges that are written right to left
		private static readonly int[] RightToLeftRanges = new int[]
		{
			1470, 1470, 1472, 1472, 1475, 1475, 1478, 1478, 1488, 1514, 1520, 1524,
			1544, 1544, 1547, 1547, 1549, 1549, 1563, 1563, 1566, 1610, 1645, 1647,
			1649, 1749, 1765, 1766, 1774, 1775, 1786, 1805, 1808, 1808, 1810, 1839,
			1869, 1957, 1969, 1969, 1984, 2026, 2036, 2037, 2042, 2042, 2048, 2069,
			2074, 2074, 2084, 2084, 2088, 2088, 2096, 2110, 2112, 2136, 2142, 2142,
			8207, 8207,
			64285, 64285, 64287, 64296, 64298, 64310, 64312, 64316, 64318, 64318,
			64320, 64321, 64323, 64324, 64326, 64449, 64467, 64829, 64848, 64911,
			64914, 64967, 65008, 65020, 65136, 65140, 65142, 65276,
			67584, 67589, 67592, 67592, 67594, 67637, 67639, 67640, 67644, 67644,
			67647, 67669, 67671, 67679, 67840, 67867, 67872, 67897, 67903, 67903,
			68096, 68096, 68112, 68115, 68117, 68119, 68121, 68147, 68160, 68167,
			68176, 68184, 68192, 68223, 68352, 68405, 68416, 68437, 68440, 68466,
			68472, 68479
		};

		/// <summary>
		/// Ranges are stored as inclusive start and end pairs at even indexes, so the table length
		/// must stay even.
		/// </summary>
		private static bool IsRightToLeft(int codePoint)
		{
			for (int r = 0; r < RightToLeftRanges.Length; r += 2)
			{
				if (codePoint >= RightToLeftRanges[r] && codePoint <= RightToLeftRanges[r + 1])
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Once a right-to-left character is seen, a left-to-right mark is inserted before the next
		/// '$', CR or LF, so the next subfield or line starts left to right. Surrogate pairs are
		/// copied whole. With removeMarks the same walk undoes this on save: the mark just before
		/// such a '$', CR or LF is the one the load put there, and only that mark is dropped.
		/// </summary>
		private string Right2Left(string toLoad, bool removeMarks = false)
		{
			char lrm = '\u200E';
			bool inRightToLeft = false;
			StringBuilder output = new StringBuilder();
			int i = 0;
			while (i < toLoad.Length)
			{
				int codePoint = char.ConvertToUtf32(toLoad, i);
				if (IsRightToLeft(codePoint))
				{
					inRightToLeft = true;
				}

				//close a right to left run before a subfield or a line end
				if ((toLoad[i] == '$' || toLoad[i] == '\r' || toLoad[i] == '\n') && inRightToLeft)
				{
					if (removeMarks)
					{
						if (output.Length > 0 && output[output.Length - 1] == lrm)
						{
							output.Length--;
						}
					}
					else
					{
						output.Append(lrm);
						pbHasRight2Left = true;
					}
					inRightToLeft = false;
				}

				int width = char.IsSurrogatePair(toLoad, i) ? 2 : 1;
				output.Append(toLoad, i, width);
				i += width;
			}
			return output.ToString();
		}

		public void MnuFileSave_Activated(object sender, EventArgs e) {
			//'Turn off auto timer to prevent actions when the auto prompt is up
			helpers clsH = new helpers();
			StopTimer();
			
			//if this is a new file, then prompt
			if ((Loaded_File.Length == 0) || (Loaded_File.ToLower().EndsWith("tmp") && array_Extract == null)) {
				//check previewed mrc data
				if (!string.IsNullOrEmpty(previewed_mrc_file_name) && File.Exists(previewed_mrc_file_name)) {
					if (clsH.MessageBox(this, "Are you sure you want to overwrite " + Path.GetFileName(previewed_mrc_file_name),
						"Save MARC File", true, true)) {
						string tempfile = clsH.GenerateTempFile();
						// The editor text is saved to a temp mnemonic file first, and then
						// converted into the previewed binary file.
						SaveFile(tempfile, false, false, false);
						
						int save_type = 0;
						string tempreturn = "";
						cxmlini.GetSettings(clsH.XMLPath(), "settings", "marceditoralwayssaveutf8", "0", ref tempreturn);
						if (tempreturn == "1") {
							save_type = 3;
						} else {
							cxmlini.GetSettings(clsH.XMLPath(), "settings", "marceditoralwayssavemarc8", "0", ref tempreturn);
							if (tempreturn == "1") {
								save_type = 2;
							}
						}
						
						mengine60.mengine60 convert = clsH.CreateMARCEngine();
						int cnt = 0;
						int p = 0;
						DateTime start_time = default(DateTime);
						DateTime stop_time = default(DateTime);
						TimeSpan elapsed_time = default(TimeSpan);
						
						start_time = DateTime.Now;
						
						// Setting 3 (always UTF-8) passes 2 to the engine, and setting 2 (always
						// MARC-8) passes 3. Without either setting, the call has no extra
						// argument.
						switch (save_type) {
							case 0:
							case 1:
								cnt = convert.ReadMnemonic(ref tempfile, ref previewed_mrc_file_name, out p);
								break;
							case 2:
								cnt = convert.ReadMnemonic(ref tempfile, ref previewed_mrc_file_name, out p, 3);
								break;
							case 3:
								cnt = convert.ReadMnemonic(ref tempfile, ref previewed_mrc_file_name, out p, 2);
								break;
							default:
								cnt = convert.ReadMnemonic(ref tempfile, ref previewed_mrc_file_name, out p);
								break;
						}
						
						// A nonzero p reports an engine error. The method returns here, leaving
						// the temp file, with the timer started again.
						if ((p != 0)) {
							clsH.MessageBox(this, "Error Number: " + p.ToString(), "", false, false);
							StartTimer();
							return;
						}
						//'Kill temp file
						try {
							if ((File.Exists(tempfile))) {
								File.Delete(tempfile);
							}
						} catch {
							
						}
						
						stop_time = DateTime.Now;
						elapsed_time = stop_time.Subtract(start_time);
						
						lbStatus.StringValue = cnt.ToString() + " records processed in " + elapsed_time.TotalSeconds.ToString("0.000000") + " seconds.";
						txt_change = false;
					} else {
						SaveAsLogic(null);
					}
				} else {
					SaveAsLogic(null);
				}
			} else if ((((txt_change || gTempSpecial != "")) || (Page_Table.Count > 0))) {
				if (Loaded_File.Length == 0) {
					SaveAsLogic(null);
				} else if ((File_Positions.Count > 0)) {
					if ((txt_change)) {
						// The current page must be written to its temp file before consolidation,
						// or its edits would be lost.
						CheckChanges();
					}
					string sRecords;
					sRecords = clsGlobal.RECORDS_PER_PAGE;
					string source = Loaded_File;
					if ((!string.IsNullOrEmpty(gModFile) && File.Exists(gModFile))) {
						source = gModFile;
					}
					//If we have multiple pages loaded, we need consolidate the changes
					Consolidate_TempFiles(source, Loaded_File, Convert.ToInt32(sRecords));
					
					//Kill modfile
					if ((!string.IsNullOrEmpty(gModFile) && File.Exists(gModFile)))
					{
						File.Delete(gModFile);
						gModFile = "";
					}
					
					//we want to reset the page table because we want to rebuild the offset table (because the offset may have changed)
					Page_Table.Clear();
					
					gTempSpecial = "";
					MaxPage = 0;
					TotalRecords = 0;
					CurrentPage = 0;
					pback_totalrecords = 0;
					pback_maxpage = 0;
					pback_currentpage = 0;
					txt_change = false;
					
					//If the data came from an extraction, we save the extraction seperately
					if ((array_Extract != null)) {
						SaveExtracted(Loaded_File, array_DestFile);
						txt_change = false;
						gTempSpecial = "";
						Page_Table.Clear();
						clsH.MessageBox(this, "Extracted data saved back to: " + array_DestFile, "File Saved", false, false);
						Close();
						return;
					} else {
						LoadFile(Loaded_File,true, true, false);
						txt_change = false;
					}
				} else {
					if ((array_Extract != null)) {
						SaveFile(Loaded_File, true, true, false);
						SaveExtracted(Loaded_File, array_DestFile);
						txt_change = false;
						gTempSpecial = "";
						Page_Table.Clear();
						pback_totalrecords = 0;
						pback_maxpage = 0;
						pback_currentpage = 0;
						clsH.MessageBox(this, "Extracted data saved back to: " + array_DestFile, "File Saved", false, false);
						txt_change = false;
						Close();
						return;
					} else {
						//If we weren't in preview mode, we need to move the changes 
						SaveFile(Loaded_File, true, true, false);
						gTempSpecial = "";
					}
				}
			} else if ((Loaded_File != "")) {
				SaveAsLogic(Loaded_File);
			}
			DeleteAutoBackup();
			StartTimer();
		}
		private void CheckChanges() {
			helpers clsH = new helpers();
			if (((File_Positions.Count > 0) && (txt_change))) {
				// Page_Table maps a page number, stored as a string, to the temp file that holds
				// that page's edits. A page gets its file the first time it is saved.
				if ((Page_Table[CurrentPage.ToString()] != null)) {
					SavePageFile((string)Page_Table[CurrentPage.ToString()]);
				} else {
					//this is a basic page;
					string newfile = clsH.GenerateTempFile();
					SavePageFile(newfile);
					Page_Table[CurrentPage.ToString()] = newfile;
				}
			}
		}
		private void Consolidate_TempFiles(string ssource, string sfilename, int recs_per_page) {
			helpers clsH = new helpers();
			//take the offset table amount the source, chunk it together, with the temp files
			//If we have any temp pages (i.e. a table dump) we need to assemble the file
			if ((Page_Table.Count > 0)) {
				string tmpfile = clsH.GenerateTempFile();
				FileStream fs_source = new FileStream(ssource, FileMode.Open, FileAccess.Read);

				FileStream dest_file = new FileStream(tmpfile, FileMode.Create, FileAccess.ReadWrite);
				byte[] bArray;
				int iTemp = 0;
				int br = 0;
				int n = 0;

				// File_Positions order defines the output order. Each page comes from its temp
				// file when one exists, otherwise from the source bytes between its start and end
				// offsets.
				foreach (Page_Positions Page in File_Positions) {
                    
					if ((Page_Table[iTemp.ToString()] != null)) {
						//We read the temp file
						FileStream current_file = new FileStream((string)Page_Table[iTemp.ToString()], FileMode.Open, FileAccess.Read);
                        
						bArray = new byte[current_file.Length];
						br = current_file.Read(bArray, 0, (int)current_file.Length);
						current_file.Close();
						dest_file.Write(bArray, 0, br);
						dest_file.Flush();
					} else {
						//We copy the unchanged page from the source.  
						fs_source.Seek(Page.start_position, SeekOrigin.Begin);
						bArray = new byte[Page.end_position - Page.start_position];
						n = fs_source.Read(bArray, 0, bArray.Length);
						dest_file.Write(bArray, 0, n);
						dest_file.Flush();
					}

					iTemp++;
				}

				dest_file.Close();

				fs_source.Close();

				//try to delete the original file
				if (File.Exists(sfilename)) {
					
					// The merged temp file replaces the target only after both streams are closed.
					File.Delete(sfilename);
					File.Move(tmpfile, sfilename);
				} else {
					File.Move(tmpfile, sfilename);
				}
			} else {
				if (ssource != sfilename) {
					File.Copy(ssource, sfilename, true);
				}
			}
		}
		private void SavePageFile(string sfilename) {
			WriteRichTextStream(rEdit, sfilename, false);
			edit_stream = file_types.mrk;
		}
		private void SaveExtracted(string load_file, string dest_file) {
			//Logic requires that 'load_file' is the original file that was loaded & dest_file is the temp file with the extracted data.
			//load_file will be overwritten with the data in dest_file.
			helpers clsH = new helpers();
			string tmp_file = clsH.GenerateTempFile();
			StreamReader srExtract = new StreamReader(dest_file, System.Text.Encoding.GetEncoding(1252));
			StreamReader srSource = new StreamReader(load_file, System.Text.Encoding.GetEncoding(1252));
			StreamWriter swDest = new StreamWriter(tmp_file, false, System.Text.Encoding.GetEncoding(1252));
			
			// array_Extract holds record positions as strings. It is sorted before the extracted
			// file is walked in order.
			array_Extract.Sort();
			int iLineLocation = -1;
			string source_data = "";
			string extra_data = "";
			
			while (srExtract.Peek() > -1) {
				extra_data = srExtract.ReadLine();
				
				// A blank line, or the final line, ends an extracted record. A final line that is
				// not blank is appended to the record first.
				if (extra_data.Trim().Length == 0 || srExtract.Peek() == -1) {
					if (extra_data.Trim().Length > 0) {
						source_data += extra_data + Environment.NewLine;
					}
					if (source_data != "") 
					{
						// When the position is listed, the record is replaced by the next record
						// read from load_file, so the two files are walked in step.
						if (array_Extract.IndexOf(iLineLocation.ToString()) > -1) 
						{
							//We've found the extracted record, now find the source record
							string sRecord = "";
							string strData = "";
							while (srSource.Peek() > -1) {
								strData = srSource.ReadLine();
								if (strData.Trim().Length == 0 || srSource.Peek() == -1) {
									if (strData.Trim().Length > 0) {
										sRecord += strData + Environment.NewLine;
									}
									if (sRecord != "") {
										source_data = sRecord + Environment.NewLine;
										break; 
									} else {
										if (srSource.Peek() == -1) {
											source_data = "";
											break;
										}
									}
								} else {
									sRecord += strData + Environment.NewLine;
								}
							}
						}
						swDest.WriteLine(source_data);
						source_data = "";
					}
				} else {
					if ((extra_data.ToLower().StartsWith("=ldr") || extra_data.ToLower().StartsWith("=000"))) {
						iLineLocation++;
					}
					source_data += extra_data + Environment.NewLine;
				}
			}
			
			srExtract.Close();
			srSource.Close();
			swDest.Close();

			try {
				// The merged result is copied over dest_file, and the extract list is cleared only
				// when that copy succeeds.
				File.Copy(tmp_file, dest_file, true);
				array_Extract = null;
			} catch (Exception) {

            clsH.MessageBox(this, "An error occurred while saving data back to the original file. Process has been terminated and no data has been modified.", "Save File Error", false, false);
			
			}

		}
	}
}
