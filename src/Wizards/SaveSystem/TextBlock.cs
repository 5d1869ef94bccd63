/*
 * Holds one named block of a save file as a list of text lines. CreateFromFileReader reads lines
 * from a FileReader for as long as its currentBlock stays the same. It drops blank lines and
 * checks any line starting with "<" against the block's own header. SkipBlock reads past the same
 * lines without keeping them, and blocks built from a name alone get the filename "<NONE>".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.SaveSystem {
    public class TextBlock {
        public string filename { get; private set; }
        public string name { get; private set; }
        private readonly List<string> textLines;
        public IEnumerable<string> TextLines { get { return textLines; } }

        public static TextBlock CreateFromFileReader(FileReader _reader) {
            var result = new TextBlock() {
                filename = _reader.filename
            };
            result.ReadFromFile(_reader);
            return result;
        }

        public static void SkipBlock(FileReader _reader) {
            string name = _reader.currentBlock;
            while (!_reader.endOfFile && _reader.currentBlock == name) {
                _reader.ReadLine();
            }
        }

        private TextBlock() {
            this.textLines = new List<string>();
        }

        public TextBlock(string _name) : this() {
            this.name = _name;
            this.filename = "<NONE>";
        }

        private void ReadFromFile(FileReader reader) {
            this.name = reader.currentBlock;
            while(!reader.endOfFile && reader.currentBlock == name) {
                string line = reader.ReadLine();
                // A line starting with "<" is treated as a header and is never stored. One that is
                // not exactly "<name>" is logged at the reader's lineNumber minus one.
                if (line.StartsWith("<")) {
                    if (!line.Equals($"<{name}>")) {
                        Debug.LogErrorFormat("Unexpected line: \"{0}\" in file: {1} line: {2}, blockName: {3}", line, reader.filename, reader.lineNumber - 1, name);
                    }
                } else if (!string.IsNullOrWhiteSpace(line)) {
                    textLines.Add(line);
                }
            }
        }

        /// <summary>
        /// Shared block with no lines. Its name and filename stay null, because the private
        /// constructor sets neither.
        /// </summary>
        public static TextBlock empty = new TextBlock();
    }
}
