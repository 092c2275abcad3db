/*
 * Converts text both ways between plain text and an escaped string-literal form in which every
 * character above 255 becomes \xNN escapes of its UTF-8 bytes, and newline, carriage return,
 * backslash and double quote become backslash escapes. Editing either text box rebuilds the other:
 * OriginTextBox feeds GetUnicode and UnicodeTextBox feeds GetOriginCode. The shared translateStats
 * field is moved off Wait while a method writes into a box, so the TextChanged handler of that box
 * does not start the reverse conversion. The radio-button handlers set unicodeType, which picks
 * the wrapper that encoding adds and decoding strips, and then re-encode the origin text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Text.RegularExpressions;
namespace UnicodeTranslate
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
        //blizzard native regex
        Regex regex= new Regex(@"\\x[eE][0-9a-fA-F](\\x[89abAB][0-9a-fA-F]){2}", RegexOptions.Compiled);
        /// <summary>
        /// Selects the wrapper around encoded text: Origin is bare, String adds quotes, Text wraps
        /// in StringToText("..."), and Message also wraps that in TriggerDebugOutput(1, ...,
        /// true);.
        /// </summary>
        private enum UnicodeOutputType{
            Origin,
            String,
            Text,
            Message
        }
        private UnicodeOutputType unicodeType = UnicodeOutputType.String;
        /// <summary>
        /// Re-entrancy guard for the two TextChanged handlers; only Wait lets a handler convert,
        /// and the other values are set while a box is being filled in code.
        /// </summary>
        private enum TranslateStats
        {
            Wait,
            ToUnicode,
            ToOrigin
        }
        private TranslateStats translateStats;
        /// <summary>
        /// Encodes OriginTextBox into UnicodeTextBox, escaping character by character and then
        /// adding the wrapper for the current unicodeType.
        /// </summary>
        private void GetUnicode()
        {

            try
            {
                // An empty input gives empty output without a wrapper. Any state other than Wait
                // keeps the write from calling GetOriginCode.
                if (OriginTextBox.Text == String.Empty)
                {
                    translateStats = TranslateStats.ToUnicode;
                    UnicodeTextBox.Text = "";
                    translateStats = TranslateStats.Wait;
                    return;
                }
                String content = "";
                StringBuilder buffer = new StringBuilder("");
                bool lastCharIsUnicode = false;

                foreach (var ch in OriginTextBox.Text)
                {
                    ///if char is unicode
                    if (ch > 255)
                    {
                        byte[] sources = Encoding.UTF8.GetBytes(ch.ToString());
                        foreach (var source in sources)
                        {
                            buffer.Append("\\x");
                            buffer.AppendFormat("{0:x2}", source);
                        }

                        lastCharIsUnicode = true;
                        continue;
                    }
                    else
                    {
                        if (lastCharIsUnicode)
                        {

                            //I don't know what's wrong here, if blizzard's way convert utf8 to ascii string(not unicode string or utf8)
                            //it just take beginning number value smaller than 255 to mind and is a conflcit set with pure ascii word
                            //I have to judge the unknown byte has a notable number or not
                            if ((ch >= '0' && ch <= '9' || char.ToLower(ch) >= 'a' && char.ToLower(ch) <= 'f'))
                            {
                                content += buffer.ToString();
                                buffer.Clear();
                            }

                        }

                        ///char switch complete translate to origin work
                        switch (ch)
                        {
                            case '\n':
                                buffer.Append(@"\n");
                                break;
                            case '\r':
                                buffer.Append(@"\r");
                                break;
                            case '\\':
                                buffer.Append(@"\\");
                                break;
                            case '\"':
                                buffer.Append(@"\""");
                                break;
                            default:
                                buffer.Append(ch);
                                break;
                        }
                        lastCharIsUnicode = false;

                    }

                }
                // Whatever is still in the buffer is appended after the loop.
                content += buffer.ToString();
                // Setting Text raises UnicodeTextBox_TextChanged at once, so the guard must be set
                // before the switch and set back to Wait after it.
                translateStats = TranslateStats.ToUnicode;
                switch (unicodeType)
                {
                    case UnicodeOutputType.Origin:
                        UnicodeTextBox.Text = content;
                        break;
                    case UnicodeOutputType.String:
                        UnicodeTextBox.Text = "\"" + content + "\"";
                        break;
                    case UnicodeOutputType.Text:
                        UnicodeTextBox.Text = "StringToText(\"" + content + "\")";
                        break;
                    case UnicodeOutputType.Message:
                        UnicodeTextBox.Text = "TriggerDebugOutput(1, StringToText(\"" + content + "\"), true);";
                        break;

                }
                translateStats = TranslateStats.Wait;

            }
            catch (Exception error)
            {
                translateStats = TranslateStats.ToUnicode;
                UnicodeTextBox.Text = error.Message;
                translateStats = TranslateStats.Wait;
            }
        }
        /// <summary>
        /// Decodes UnicodeTextBox back into OriginTextBox by checking for invalid characters,
        /// decoding 3-byte \x escapes, undoing backslash escapes and then stripping the wrapper.
        /// </summary>
        private void GetOriginCode()
        {

            try
            {
                if (UnicodeTextBox.Text == String.Empty)
                {
                    translateStats = TranslateStats.ToUnicode;
                    OriginTextBox.Text = "";
                    translateStats = TranslateStats.Wait;
                    return;
                }
                String content = UnicodeTextBox.Text;
                //translate only unicode code to origin string, other char in input will not be touched
                //for summary invalid char just return output as unicode
                bool hasInvalidChar = false;
                // Escaped input should hold only characters up to 255. If any are above that, the
                // output becomes this prefix followed by those characters separated by full-width
                // commas, and nothing is decoded.
                String collector = "存在无效的字符：";
                foreach (var ch in UnicodeTextBox.Text)
                {
                    if (ch > 255)
                    {
                        if (hasInvalidChar)
                        {
                            collector += "，" + ch.ToString();
                        }
                        else
                        {
                            collector += ch.ToString();
                        }
                        hasInvalidChar = true;
                    }
                }
                if (hasInvalidChar)
                {
                    translateStats = TranslateStats.ToOrigin;
                    OriginTextBox.Text = collector;
                    translateStats = TranslateStats.Wait;
                    return;
                }
                // The pattern matches a 3-byte UTF-8 sequence, a lead byte E0-EF and two continuation
                // bytes, so a match starts on a character boundary and only 3-byte sequences are
                // decoded. Shorter or longer sequences stay escaped in the output.
                MatchCollection matches = regex.Matches(content);
                String match;
                int tempData;
                List<String> hasTranslate = new List<string>();
                
                foreach (var m in matches)
                {
                    
                    match = m.ToString();
                    // Replace already swaps every occurrence of a sequence at once, so a repeated
                    // match has nothing left to replace and is skipped.
                    if (hasTranslate.Contains(match))
                        continue;
                    hasTranslate.Add(match);
                    match = match.Replace(@"\x", "");
                    byte[] bytedata = new byte[3];
                    // With "\x" removed, six hex digits are left. For example, "e4b8ad" parses to
                    // 0xE4B8AD, and the shifts store AD, B8 and E4 into indexes 2, 1 and 0.
                    tempData = int.Parse(match, System.Globalization.NumberStyles.HexNumber);
                    bytedata[2] = (byte)tempData;
                    tempData = tempData >> 8;
                    bytedata[1] = (byte)tempData;
                    tempData = tempData >> 8;
                    bytedata[0] = (byte)tempData;
                    content=content.Replace(m.ToString(), Encoding.UTF8.GetString(bytedata));
                    
                }
                //convert \\r && \\n to origin
                content = Regex.Replace(content, @"\\([nr\\""])", escape =>
                {
                    switch (escape.Groups[1].Value)
                    {
                        case "n": return "\n";
                        case "r": return "\r";
                        default: return escape.Groups[1].Value;
                    }
                });
                translateStats = TranslateStats.ToOrigin;
                switch (unicodeType)
                {
                    // The wrapper is stripped only when both ends match, so text without a wrapper
                    // passes through unchanged.
                    case UnicodeOutputType.String:
                        if (content.StartsWith("\"") && content.EndsWith("\""))
                            content = content.Substring(1, content.Count() - 2);
                        break;
                    case UnicodeOutputType.Text:
                        // "StringToText(\"" is 14 characters and the closing "\")" is 2, so 16 are
                        // removed in total.
                        if (content.StartsWith("StringToText(\"") && content.EndsWith("\")"))
                            content = content.Substring(14, content.Count() - 16);
                        break;
                    case UnicodeOutputType.Message:
                        // The prefix with a space is 36 characters and the suffix "\"), true);" is
                        // 10, giving 46. The next three checks cover the forms with no space after
                        // one or both commas: 35+9=44, 36+9=45 and 35+10=45.
                        if (content.StartsWith("TriggerDebugOutput(1, StringToText(\"") && content.EndsWith("\"), true);"))
                            content = content.Substring(36, content.Count() - 46);
                        if (content.StartsWith("TriggerDebugOutput(1,StringToText(\"") && content.EndsWith("\"),true);"))
                            content = content.Substring(35, content.Count() - 44);
                        if (content.StartsWith("TriggerDebugOutput(1, StringToText(\"") && content.EndsWith("\"),true);"))
                            content = content.Substring(36, content.Count() - 45);
                        if (content.StartsWith("TriggerDebugOutput(1,StringToText(\"") && content.EndsWith("\"), true);"))
                            content = content.Substring(35, content.Count() - 45);
                        break;
                    case UnicodeOutputType.Origin:
                        break;
                }
                OriginTextBox.Text = content;
                translateStats = TranslateStats.Wait;

            }

            catch (Exception error)
            {
                translateStats = TranslateStats.ToUnicode;
                OriginTextBox.Text = error.Message;
                translateStats = TranslateStats.Wait;
            }
            

        }
        /// <summary>
        /// Runs only in the Wait state, so text written here by GetOriginCode does not encode
        /// again. Handled stops the routed event from bubbling further.
        /// </summary>
        private void OriginTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (translateStats==TranslateStats.Wait)
            {
                GetUnicode();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Mirrors OriginTextBox_TextChanged: it decodes only when no conversion is already writing
        /// into the box.
        /// </summary>
        private void UnicodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (translateStats == TranslateStats.Wait)
            {
                GetOriginCode();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each format handler re-encodes from OriginTextBox, so the Unicode box takes the new
        /// wrapper right away. The origin text is not rebuilt.
        /// </summary>
        private void AsOrigin_Checked(object sender, RoutedEventArgs e)
        {
            unicodeType = UnicodeOutputType.Origin;
            GetUnicode();
        }

        private void AsString_Checked(object sender, RoutedEventArgs e)
        {
            unicodeType = UnicodeOutputType.String;
            GetUnicode();
        }

        private void AsText_Checked(object sender, RoutedEventArgs e)
        {
            unicodeType = UnicodeOutputType.Text;
            GetUnicode();
        }

        private void AsMessage_Checked(object sender, RoutedEventArgs e)
        {
            unicodeType = UnicodeOutputType.Message;
            GetUnicode();
        }
    }
}
