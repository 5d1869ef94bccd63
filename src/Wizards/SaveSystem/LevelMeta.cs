using System;

namespace Wizards.SaveSystem 
{
    /// <summary>
    /// Pairs a save file's name with its header for display in a load list.
    /// </summary>
    public struct LevelMeta
    {
        public readonly string filename;
        public readonly LevelHeader header;

        public LevelMeta(string filename, LevelHeader header)
        {
            this.filename = filename;
            this.header = header;
        }

        public string ButtonLabel()
        {
            // if level is today's date, display just the time
            var timeFormat = header.time.Date.Equals( DateTime.Now.Date ) ? "HH:mm:ss" : "yyy-MM-dd HH:mm:ss"; // 24-hour Hours:Minutes:Seconds
            // if the level was saved on a different day, display the date and time

            var timestamp = header.time.ToString(timeFormat);
            string resultString = string.Format("{0} ({1})", header.description, timestamp);
            return resultString;
        }
    }
}
