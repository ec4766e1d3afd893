namespace RalmeZa.Web.Extensions
{
    using System.Linq;
    using System.Text.RegularExpressions;

    public class WordCensor
    {
        // masks each bad word of the text, as a whole word and in any case, with as many '*'
        public string CensorWord(string text, BadWord badWords)
        {
            if (string.IsNullOrEmpty(text) || !badWords.BadWords.Any())
            {
                return text;
            }
            string pattern = @"\b(" + string.Join("|", badWords.BadWords.Select(Regex.Escape)) + @")\b";
            return Regex.Replace(text, pattern, m => new string('*', m.Length), RegexOptions.IgnoreCase);
        }
    }
}
