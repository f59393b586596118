/*
 * Removes IRC formatting from a line of text. Single formatting control characters are deleted
 * outright, and each colour marker (char 3) is deleted along with the digits that follow it. The
 * constructor does the work once and keeps both the raw text (IRCText) and the stripped text
 * (Text).
 */
using System;
using System.Text.RegularExpressions;

namespace IrcCodeHandler
{
	public class StripCodes
	{
		private string strText;
		public string Text { get{return strText;}}
		private string strIRCText;
		public string IRCText { get{return strIRCText;}}
		public StripCodes(string IRCText)
		{
			strIRCText = IRCText;
			//check for codes
			strText = Strip(IRCText);
		}

		private string Strip(string text)
		{
			// Control characters that take no arguments are removed before the colour markers are
			// scanned.
			text = text.Replace(((char)15).ToString(), "");
			text = text.Replace(((char)2).ToString(), "");
			text = text.Replace(((char)1).ToString(), "");
			text = text.Replace(((char)31).ToString(), "");
			text = text.Replace(((char)22).ToString(), "");

			int position = 0;
			int length = 0;

			int firstPosition = 0;
			
			// Five spaces pad the end, so a colour code near the end still has five characters to
			// probe; they are cut off again below.
			text += "     ";
			int totalLength = text.Length;

			int intCodeLength = 5;
			string sub = "";

			// After a hit, the search restarts one character past the marker, which stays in place
			// until the final Replace; totalLength shrinks by however many digits were cut, so the
			// bound stays in step with the text.
			for(; (position <= totalLength) && (firstPosition > -1); position = firstPosition + 1)
			{
				length = totalLength - position;

				firstPosition = text.IndexOf(((char)3), position, length);
				if(firstPosition == -1)
					break;

				// The five-character Substring needs five characters after the marker.
				if(firstPosition + 1 + intCodeLength <= totalLength)
				{

					// The longest form is tried first, and each pattern is exactly as long as the
					// text it probes, so a match means the whole probe has that shape. For
					// example, "\x0304,12Hi" loses "04,12", while "\x034Hi" falls through to the
					// one-digit case and loses only "4".
					sub = text.Substring((firstPosition + 1), 5);
					Match m1 = Regex.Match(sub, @"(\d\d,\d\d)", RegexOptions.IgnoreCase);
					if(m1.Success)
					{
						text = text.Remove(firstPosition + 1, 5);
						totalLength = totalLength - 5;
					}
					else
					{
						sub = text.Substring((firstPosition + 1), 4);
						m1 = Regex.Match(sub, @"(\d,\d\d)", RegexOptions.IgnoreCase);
						if(m1.Success)
						{
							text = text.Remove(firstPosition + 1, 4);
							totalLength = totalLength - 4;
						}
						else
						{
							sub = text.Substring((firstPosition + 1), 4);
							m1 = Regex.Match(sub, @"(\d\d,\d)", RegexOptions.IgnoreCase);
							if(m1.Success)
							{
								text = text.Remove(firstPosition + 1, 4);
								totalLength = totalLength - 4;
							}
							else
							{
								sub = text.Substring((firstPosition + 1), 3);
								m1 = Regex.Match(sub, @"(\d,\d)", RegexOptions.IgnoreCase);
								if(m1.Success)
								{
									text = text.Remove(firstPosition + 1, 3);
									totalLength = totalLength - 3;
								}
								else
								{
									sub = text.Substring((firstPosition + 1), 2);
									m1 = Regex.Match(sub, @"(\d\d)", RegexOptions.IgnoreCase);
									if(m1.Success)
									{
										text = text.Remove(firstPosition + 1, 2);
										totalLength = totalLength - 2;
									}
									else
									{
										sub = text.Substring((firstPosition + 1), 1);
										m1 = Regex.Match(sub, @"(\d)", RegexOptions.IgnoreCase);
										if(m1.Success)
										{
											text = text.Remove(firstPosition + 1, 1);
											totalLength = totalLength - 1;
										}
									}
								}
							}
						}
					}
				}
				
			}

			text = text.Replace(((char)3).ToString(), "");
			// Only digits right after markers are cut, so the five padding spaces are still at the
			// end, and dropping the last five characters removes exactly them.
			return text.Substring(0, text.Length - 5);
		}
	}
}
