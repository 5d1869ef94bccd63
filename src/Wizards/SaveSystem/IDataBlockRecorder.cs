/*
 * Writes save data as keyed values, list values, comments and raw lines, grouped into named blocks
 * or comment blocks. The recorder is disposable, so it can be used in a using block.
 */
using System;

namespace Wizards.SaveSystem
{
    public interface IDataBlockRecorder : IDisposable
    {
        public void WriteData(string _key, object _value);
        /// <summary>
        /// The two nullable overloads are split by constraint: this one takes Nullable&lt;T&gt; for
        /// value types, and the next takes reference types, so both can be passed null.
        /// </summary>
        public void WriteNullableData<T>(string _key, T? _value) where T : struct;
        public void WriteNullableData<T>(string _key, T _value) where T : class;
        public void WriteListData(string _key, object _value);

        public void WriteComment(string _comment);
        public void WriteLine(string _line);
        public void StartBlock(string blockName);
        public void EndBlock();
        public void StartCommentBlock(string _name);
    }
}
