using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace MailClient.Importers.Dbx
{
    /// <summary>
    /// Tree structure containing index for retrieving subfolder(s)
    /// </summary>
    internal class TreeCollection : IEnumerable<long>
    {
        private readonly Stream inputStream;
        private readonly long nodeOffset;
        private TreeHeaderStruct bufferHeader;
        private readonly TreeEntryStruct[] bufferNodes;

        /// <summary>
        /// Gets number of index nodes in this subnode.
        /// </summary>
        public int Count
        {
            get { return bufferHeader.EntryCount; }
        }

        /// <summary>
        /// Gets instance of TreeCollection
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public TreeCollection GetSubnode(int index)
        {
            // Valid indexes are 0 to Count - 1. Count comes from a single byte in the file, so a
            // node holds at most 255 entries.
            if (index >= Count || index < 0)
            {
                throw new ArgumentOutOfRangeException(MailClient.Resources.Importers.Dbx.IncorrectIndexSpecified);
            }
            // A child pointer of 0 marks an entry without a subtree.
            if (bufferNodes[index].ChildNodePtr == 0) //if there are no subnodes then return null
            {
                return null;
            }
            return new TreeCollection(inputStream, bufferNodes[index].ChildNodePtr);
        }

        /// <summary>
        /// Gets the Value of the node as an integer
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public long GetValue(int index)
        {
            // Pointers are stored as 32-bit unsigned values and widened to long. An out-of-range
            // index throws from the array access.
            return bufferNodes[index].ValuePtr;
        }

        /// <summary>
        /// Creates an instace of TreeCollection.
        /// Reads the structure of the Subnode and initializes bufferHeader and bufferNodes objects
        /// </summary>
        /// <param name="inputStream">Stream of already opened input file to read the structure from</param>
        /// <param name="offset">Offset of the start of structure in the inputStream</param>
        public TreeCollection(Stream inputStream, long offset)
        {
            var reader = new BinaryReader(inputStream);
            // Seeks the shared stream, so callers must not rely on its position afterwards. All
            // entries are read here, which lets enumeration construct further nodes between
            // yields.
            inputStream.Seek(offset, SeekOrigin.Begin);
            this.inputStream = inputStream;
            this.nodeOffset = offset;
            bufferHeader = Utils.Utils.ReadStruct<TreeHeaderStruct>(reader);
            bufferNodes = new TreeEntryStruct[bufferHeader.EntryCount];
            for (var i = 0; i < bufferHeader.EntryCount; i++)
            {
                bufferNodes[i] = Utils.Utils.ReadStruct<TreeEntryStruct>(reader);
            }
        }

        /// <summary>
        /// Iterates the values of all the nodes
        /// </summary>
        /// <returns></returns>
        public IEnumerator<long> GetEnumerator()
        {
            // Depth-first walk with an explicit stack instead of recursion. The visited set holds
            // node offsets, so a pointer loop in a damaged file ends the walk instead of running
            // forever.
            var visited = new HashSet<long> { nodeOffset };
            var pending = new Stack<KeyValuePair<TreeCollection, int>>();
            pending.Push(new KeyValuePair<TreeCollection, int>(this, 0));
            while (pending.Count > 0)
            {
                var frame = pending.Pop();
                var node = frame.Key;
                var i = frame.Value;
                if (i < node.Count)
                {
                    // The next index is pushed before the child, so the child subtree is yielded
                    // completely before entry i + 1. Order: value i, subtree of entry i, entry i +
                    // 1, and after the last entry the header's child subtree.
                    pending.Push(new KeyValuePair<TreeCollection, int>(node, i + 1));
                    yield return node.GetValue(i);
                    long childPtr = node.bufferNodes[i].ChildNodePtr;
                    if (childPtr != 0 && visited.Add(childPtr))
                    {
                        pending.Push(new KeyValuePair<TreeCollection, int>(new TreeCollection(node.inputStream, childPtr), 0));
                    }
                }
                else
                {
                    //this happens when the tree structure is being rebalanced
                    //see http://msdn.microsoft.com/en-in/library/bb357340.aspx
                    long trailingPtr = node.bufferHeader.ChildNodePtr;
                    if (trailingPtr != 0 && visited.Add(trailingPtr))
                    {
                        pending.Push(new KeyValuePair<TreeCollection, int>(new TreeCollection(node.inputStream, trailingPtr), 0));
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Header of the SubNode in file
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TreeHeaderStruct
        {
            internal uint ObjectMarker;
            internal uint Unused1;
            internal uint ChildNodePtr;
            internal uint ParentNodePtr;
            internal byte NodeId;
            internal byte EntryCount;
            internal ushort Unused2;
            internal uint NumValues;
        }

        /// <summary>
        /// Actual data (index) in the file
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TreeEntryStruct
        {
            internal uint ValuePtr;
            internal uint ChildNodePtr;
            internal uint ValueCount;
        }
    }
}
