/*
 * Records data blocks as in-memory DataBlock objects through the same IDataBlockRecorder calls a
 * file writer receives, then hands them out by enumeration. Callers StartBlock, write pairs into
 * the single open block, EndBlock, and finally Dispose; enumeration only works after Dispose, and
 * writes throw after it. Blocks cannot nest, and comment blocks are tracked by one flag with their
 * text dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Wizards.SaveSystem
{
	public class InMemoryDataBlockStore : IDataBlockRecorder, IDisposable, IEnumerable<DataBlock>
	{
		/// <summary>
		/// Finished blocks in the order they were ended; Dispose also appends a block left open.
		/// </summary>
		List<DataBlock> dataBlocks;
		/// <summary>
		/// The one open block, or null between blocks; StartBlock and every data write check it.
		/// </summary>
		DataBlock currentDataBlock;
		bool closed;
		/// <summary>
		/// Comment blocks never create a DataBlock, so data written inside one lands in whatever
		/// data block is open.
		/// </summary>
		bool inCommentBlock;

		public InMemoryDataBlockStore()
		{
			dataBlocks = new List<DataBlock> ();
			currentDataBlock = null;
			closed = false;
			inCommentBlock = false;
		}

		public void Dispose ()
		{
			if (currentDataBlock != null) {
				dataBlocks.Add (currentDataBlock);
				currentDataBlock = null;
			}
			closed = true;
		}

		void WriteCheck ()
		{
			if (closed) {
				throw new InvalidOperationException ("Cannot write more data to InMemoryDataBlockStore after Disposing");
			}
		}

		void BlockCheck ()
		{
			WriteCheck ();
			if (currentDataBlock == null) {
				throw new InvalidOperationException ("Not currently in a block, cannot write data");
			}
		}

		/// <summary>
		/// With a data block open inside a comment block, the first EndBlock finishes the data
		/// block and the second only clears inCommentBlock.
		/// </summary>
		public void EndBlock ()
		{
			WriteCheck ();
			if (currentDataBlock == null) {
				if (inCommentBlock) {
					inCommentBlock = false;
					return;
				} else {
					throw new InvalidOperationException ("Not currently in a block, cannot EndBlock");
				}
			}
			dataBlocks.Add (currentDataBlock);
			currentDataBlock = null;
		}

		public void StartBlock (string blockName)
		{
			WriteCheck ();
			if (currentDataBlock != null) {
				throw new InvalidOperationException ("Already in a block, cannot StartBlock");
			}
			currentDataBlock = new DataBlock(blockName);
		}

		public void StartCommentBlock (string _name)
		{
			if (inCommentBlock) {
				throw new NotImplementedException ("InMemoryDataBlockStore cannot handle comment blocks inside other comment blocks");
			}
			inCommentBlock = true;
		}

        public void WriteComment (string _comment)
		{
		}

        public void WriteLine (string _line)
		{
			throw new NotImplementedException ("InMemoryDataBlockStore does NOT support WriteLine");
		}

        public void WriteData (string _key, object _value)
		{
			BlockCheck ();
			if (_value != null) {
				currentDataBlock.AddDataPair (new DataPair (_key, _value));
			}
		}

		public void WriteListData (string _key, object _value)
		{
			BlockCheck ();
			currentDataBlock.AddDataListElement (new DataPair (_key, _value));
		}

		public void WriteNullableData<T> (string _key, T? _value) where T : struct
		{
			BlockCheck ();
			if (_value.HasValue) {
				WriteData (_key, _value.Value);
			}
		}

		public void WriteNullableData<T> (string _key, T _value) where T : class
		{
			BlockCheck ();
			if (_value != null) {
				WriteData (_key, _value);
			}
		}

		/// <summary>
		/// Enumerating before Dispose throws, so callers always see the final list, including any
		/// block Dispose closed.
		/// </summary>
		public IEnumerator<DataBlock> GetEnumerator ()
		{
			if (!closed) {
				throw new InvalidOperationException ("Cannot enumerate DataBlocks before Disposing InMemoryDataBlockStore");
			}
			return dataBlocks.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}
	}
}
