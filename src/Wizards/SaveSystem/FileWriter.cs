using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Wizards.SaveSystem
{
    /// <summary> Write stuff out to a file, formatted neatly for human-readability & hackability. </summary>
	public class FileWriter : IDataBlockRecorder, IDisposable
    {
        public string filename { get; private set; }

        private readonly StreamWriter writer;

        // the blockStack lets us nest data blocks to any depth as long as beginDataBlock and endDataBlock are always paired.
        // you can also use it to watch which blocks are currently open for those juicy error messages.
        private readonly Stack<string> blockStack;

        /// <summary> Indentation string based on blockStack length. </summary>
        private string indent;

        /// <summary> Create a new FileWriter for the given filename, and put a datestamp at the top. </summary>
        public FileWriter(string _filename)
        {
            filename = _filename;
            writer = new StreamWriter(_filename);
            blockStack = new Stack<string>();
            indent = "";

            // Only the part after the last forward slash is written, so a path built with
            // backslashes keeps its full text in this header comment.
            WriteComment(_filename.Substring(_filename.LastIndexOf("/")+1));
            WriteComment(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss (zzz)"));
            WriteComment("v:" + Application.version);
            WriteLine("");
        }


        /// <summary> Write plaintext data. </summary>
        public void WriteData(string _key, object _value)
        {
            // A null value writes no line at all, so a reader sees the key as absent rather than
            // empty.
            if (_value == null)
            {
                return;
            }

            // The indent goes in front of the formatted pair, so a key two blocks deep is written
            // with four leading spaces.
            writer.WriteLine(string.Format("{1}{0}", new DataPair(_key, _value).GetFileLine(), indent));
        }

        /// <summary> Write Nullable data. </summary>
        public void WriteNullableData<T>(string _key, T? _value) where T : struct
        {
            if (_value.HasValue)
            {
                writer.WriteLine(string.Format("{1}{0}", new DataPair(_key, _value.Value).GetFileLine(), indent));
            }
        }

        /// <summary> Write Reference Nullable data. </summary>
        public void WriteNullableData<T>(string _key, T _value) where T : class
        {
            if (!(_value == null))
            {
                writer.WriteLine(string.Format("{1}{0}", new DataPair(_key, _value).GetFileLine(), indent));
            }
        }

        public void WriteListData(string _key, object _value)
        {
            // List elements are written with "[]" after the key, so "tiles" becomes "tiles[]" and
            // repeated lines can be told apart from single values; null is not skipped here.
            DataPair pair = new DataPair(string.Format("{0}[]", _key), _value);
            writer.WriteLine(string.Format("{1}{0}", pair.GetFileLine(), indent));
        }
        
        /// <summary> Comments are lines of plaintext beginning with '#'. They're read/skipped by the SaveReader. </summary>
        public void WriteComment(string _comment)
        {
            writer.WriteLine(string.Format("{1}# {0}", _comment, indent));
        }
        
        /// <summary> Same as WriteComment, but start and end with # to make them stand out. </summary>
        private void WriteBlockHeaderComment(string _comment)
        {
            // The blank line and the two bare "#" lines frame the header so it stands apart from
            // ordinary comments.
            writer.WriteLine();
            writer.WriteLine(indent+"#");
            WriteComment(_comment);
            writer.WriteLine(indent+"#");
        }

        /// <summary> Write a single line to the file, no other shenanigans.
        /// This works, but it's an extremely low-level function; you should almost never need it. </summary>
        public void WriteLine(string _line)
        {
            writer.WriteLine(string.Format("{1}{0}", _line, indent));
        }

        /// <summary> New line. Makes block-level comments easily distinguishable from blank lines between comments. </summary>
        public void NewLine()
        {
            writer.WriteLine();
        }

        /// <summary> Opens a new data block with the given name. </summary>
        public void StartBlock(string blockName)
        {
            blockStack.Push(blockName);
            // The tag is written before UpdateIndent, so the opening tag sits at the parent's
            // depth and its contents one level deeper.
            writer.WriteLine(string.Format("{1}<{0}>", blockName, indent));
            UpdateIndent();
        }

        /// <summary> Wraps up the current data block. </summary>
        public void EndBlock()
        {
            // An unmatched EndBlock pops nothing; it logs and writes a blank line instead of
            // throwing.
            string blockName = blockStack.Count > 0 ? blockStack.Pop() : null;
            // The indent is reduced before the closing tag is written, so the closing tag lines up
            // with its opening tag.
            UpdateIndent();
            if (blockName == null)
            {
                Dev.Log("Error", "Tried to end block, but no blocks remaining in file:", filename);
                writer.WriteLine();
                return;
            }

            // Comment blocks were pushed with a "comment:" prefix; they close with a comment line,
            // not a tag.
            if (blockName.StartsWith("comment:"))
            {
                // this is a comment block
                blockName = blockName.Substring(8);
                WriteComment(string.Format("END - {0}", blockName));
                return;
            }

            writer.WriteLine(string.Format("{1}</{0}>", blockName, indent));
        }

        public void StartCommentBlock(string _name)
        {
            blockStack.Push("comment:"+_name);
            // The header is written at the outer indent; only the lines inside the comment block
            // are indented further.
            WriteBlockHeaderComment(_name);
            UpdateIndent();
        }

        /// <summary> Write the file to disk. Shortcut for writer.Dispose(). </summary>
        public void Dispose()
        {
            // The trailing newline must be written before the stream is disposed, or it is lost.
            NewLine();
            writer.Dispose();
        }

        /// <summary> Update indent to maintain a neatly formatted file. </summary>
        private void UpdateIndent()
        {
            // Each open block adds two spaces, so three open blocks give six spaces.
            if (blockStack.Count > 0)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < blockStack.Count; i++)
                {
                    sb.Append("  ");      // two spaces
                }
                indent = sb.ToString();
            }
            else
            {
                indent = "";
            }
        }
    }
}
