/*
 * Loads the list of words to censor from a JSON file; the method returns a new BadWord and leaves
 * the instance it is called on unchanged.
 */
namespace RalmeZa.Web.Extensions
{
    using System.Collections.Generic;
    using System.IO;
    using Newtonsoft.Json;

    public class BadWord
    {
        public List<string> BadWords { get; set; }

        // the file holds a JSON array of words
        public BadWord GetBadWordsFromFile(string path)
        {
            return new BadWord { BadWords = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(path)) };
        }
    }
}
