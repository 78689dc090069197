/*
 * Keeps an indexed list of memory segments and gives each one a block of a fixed-size memory.
 * Sequence and SequenceList hold playback settings. ConfigureSegment allocates: it rounds the size
 * up, takes the smallest free block that fits and splits off any remainder. Removal and
 * replacement go through ReturnUsedBlock, which merges the freed block with free neighbours. The
 * same MemoryBlock objects are linked into AdjacentList, in address order, and FreeList, sorted by
 * size. Pack moves used blocks toward address zero through a caller-supplied move.
 */
using System;
using System.Collections.Generic;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    /// <summary>
    /// Index order in List is the caller's order and says nothing about where blocks sit in memory.
    /// Each add, insert, replace or removal also allocates or frees a block.
    /// </summary>
    public class MemorySegmentList : IEnumerable<MemorySegment>, IList<MemorySegment>, System.Collections.IList, System.Collections.ICollection
    {
        internal List<MemorySegment> List;
        /// <summary>
        /// Every block, used or free, in ascending address order, covering 0 to MemorySize with no
        /// gaps; ReturnUsedBlock and Pack find neighbours through it.
        /// </summary>
        internal LinkedList<MemoryBlock> AdjacentList;
        /// <summary>
        /// Only free blocks, by ascending Size, so GetFreeBlock's first match is the best fit and
        /// Last is the largest.
        /// </summary>
        internal LinkedList<MemoryBlock> FreeList;
        /// <summary>
        /// The rounding in ConfigureSegment gives multiples of this only when it is a power of two;
        /// a value of 1 leaves sizes unchanged.
        /// </summary>
        internal int MinBlockSize;
        internal int MemorySize;
        internal bool IsDram;
        internal MemorySegmentList(int memorySize, int minBlockSize)
        {
            this.MemorySize = memorySize;
            this.MinBlockSize = minBlockSize;
            this.IsDram = minBlockSize > 1;
            List = new List<MemorySegment>();
            AdjacentList = new LinkedList<MemoryBlock>();
            FreeList = new LinkedList<MemoryBlock>();
            InitializeLists();
        }
        public MemorySegment this[int index]
        {
            get { return List[index]; }
            set
            {
                // The old block is freed before the new segment is configured, so the new segment
                // can reuse the space just released.
                MemorySegment old = List[index];
                old.Configured = false;
                this.ReturnUsedBlock(old.Block);
                ConfigureSegment(value);
                List[index] = value;
            }
        }

        object System.Collections.IList.this[int index]
        {
            get { return List[index]; }
            set { this[index] = (MemorySegment)value; }
        }

        public int Count { get { return List.Count; } }
        public int FreeSpace
        {
            get
            {
                // This total can exceed MaxFreeBlock when free space is split up, so a segment
                // this large may still not fit.
                int space = 0;
                foreach (MemoryBlock block in FreeList) space += block.Size;
                return space;
            }
        }
        public bool IsFixedSize { get { return false; } }
        public bool IsReadOnly { get { return false; } }
        public bool IsSynchronized { get { return false; } }
        public int MaxFreeBlock
        {
            get
            {
                if (FreeList.Last != null)
                {
                    return FreeList.Last.Value.Size;
                }
                else
                {
                    return 0;
                }
            }
        }
        public object SyncRoot
        {
            get { return ((System.Collections.ICollection)List).SyncRoot; }
        }

        #region Private methods
        /// <summary>
        /// AddFirst(value) creates a fresh node, so the block's node fields are repointed to the
        /// nodes actually in the lists.
        /// </summary>
        private void InitializeLists()
        {
            MemoryBlock entireMemory = new MemoryBlock(0, MemorySize);
            AdjacentList.AddFirst(entireMemory);
            entireMemory.AdjacentListNode = AdjacentList.First;
            FreeList.AddFirst(entireMemory);
            entireMemory.FreeListNode = FreeList.First;
        }

        /// <summary>
        /// Walks FreeList from the smallest block and takes the first one of at least minSize. It
        /// unlinks that block from FreeList only, and throws when none is big enough.
        /// </summary>
        private MemoryBlock GetFreeBlock(int minSize)
        {
            MemoryBlock block = FreeList.First.Value;
            while (block != null)
            {
                if (block.Size >= minSize) break;
                block = block.FreeListNode.Next != null ? block.FreeListNode.Next.Value : null;
            }
            if (block == null) throw new ApplicationException("Cannot add segment.  Insufficient space.");
            FreeList.Remove(block.FreeListNode);
            return block;
        }
        /// <summary>
        /// Splits block in place: it keeps its address and first newSize units, and the rest
        /// becomes a free block right after it. Example: a block at 0 of size 100 resized to 16
        /// leaves a free block at 16 of size 84.
        /// </summary>
        internal void ResizeBlock(MemoryBlock block, int newSize)
        {
            int newAddress = block.Address + newSize;
            int newFreeSize = block.Size - newSize;
            MemoryBlock newBlock = new MemoryBlock(newAddress, newFreeSize);
            AdjacentList.AddAfter(block.AdjacentListNode, newBlock.AdjacentListNode);
            ReturnFreeBlock(newBlock);
            block.Size = newSize;
        }
        /// <summary>
        /// Inserts before the first larger node, or before an equal-size node with a higher address
        /// that is not last, otherwise after the last node. Example: with sizes 8, 16 at 64 and 32,
        /// a block of 16 at 32 lands before the 16 at 64.
        /// </summary>
        private void ReturnFreeBlock(MemoryBlock block)
        {
            if (FreeList.Count == 0)
            {
                FreeList.AddFirst(block.FreeListNode);
                return;
            }
            int size = block.Size;
            LinkedListNode<MemoryBlock> node = FreeList.First;
            while (true)
            {
                if (node.Value.Size > size)
                {
                    FreeList.AddBefore(node, block.FreeListNode);
                    break;
                }
                else if (node.Next == null)
                {
                    FreeList.AddAfter(node, block.FreeListNode);
                    break;
                }
                else if (node.Value.Size == size && node.Value.Address > block.Address)
                {
                    FreeList.AddBefore(node, block.FreeListNode);
                    break;
                }
                else
                {
                    node = node.Next;
                }
            }
        }
        /// <summary>
        /// Merges the freed block with a free neighbour on each side, unlinking them from both
        /// lists so block absorbs them. Example: a free block at 0 of size 16, this block at 16 of
        /// size 16, and a free block at 32 of size 32 become one free block at 0 of size 64.
        /// </summary>
        private void ReturnUsedBlock(MemoryBlock block)
        {
            LinkedListNode<MemoryBlock> node = block.AdjacentListNode;
            if (node.Previous != null)
            {
                MemoryBlock prevBlock = node.Previous.Value;
                if (!prevBlock.InUse)
                {
                    FreeList.Remove(prevBlock.FreeListNode);
                    AdjacentList.Remove(node.Previous);
                    block.Address = prevBlock.Address;
                    block.Size = block.Size + prevBlock.Size;
                }
            }
            if (node.Next != null)
            {
                MemoryBlock nextBlock = node.Next.Value;
                if (!nextBlock.InUse)
                {
                    FreeList.Remove(nextBlock.FreeListNode);
                    AdjacentList.Remove(node.Next);
                    block.Size = block.Size + nextBlock.Size;
                }
            }
            block.InUse = false;
            ReturnFreeBlock(block);
        }
        private void ConfigureSegment(MemorySegment segment)
        {
            // A segment holds only one Block reference, so it cannot be configured twice or into
            // two lists.
            if (segment.Configured) throw new ApplicationException("Segment is already configured");
            if (segment.Size <= 0) throw new ApplicationException("Invalid segment length");
            if (segment.Size > this.MaxFreeBlock) throw new ApplicationException("Segment size is greater than the largest free block");
            // Example with MinBlockSize 8: size 10 gives (10 + 7) & ~7 = 16. The check above uses
            // the unrounded size, so a rounded size can still exceed every free block, and
            // GetFreeBlock then throws.
            int actualSize = (segment.Size + MinBlockSize - 1) & ~(MinBlockSize - 1);
            MemoryBlock block = GetFreeBlock(actualSize);
            if (block.Size != actualSize)
            {
                ResizeBlock(block, actualSize);
            }
            block.InUse = true;
            segment.Configured = true;
            segment.SegmentList = this;
            segment.IsDram = this.IsDram;
            // The segment keeps the block object itself, so it sees address changes made later by
            // Pack.
            segment.Block = block;
        }
        /// <summary>
        /// Compacts memory so free space collects at the top. node stays on one free block (the
        /// local usedBlock) as it climbs past the used block after it (freeBlock). move gets that
        /// used block's current address, its new lower address and its size.
        /// </summary>
        internal void Pack(MemoryMoveDelegate move)
        {
            LinkedListNode<MemoryBlock> node = AdjacentList.First;
            while (node.Next != null)
            {
                if (node.Value.InUse)
                {
                    node = node.Next;  //Nothing to do, move along
                }
                else
                {
                    MemoryBlock freeBlock = node.Next.Value;
                    MemoryBlock usedBlock = node.Value;
                    move(freeBlock.Address, usedBlock.Address, freeBlock.Size);
                    // The two blocks swap places within the same span: the used block takes the
                    // free block's start, and the free block starts right after the used block
                    // ends.
                    freeBlock.Address = usedBlock.Address;
                    usedBlock.Address = freeBlock.Address + freeBlock.Size;
                    AdjacentList.Remove(node);
                    AdjacentList.AddAfter(freeBlock.AdjacentListNode, node);
                    if (node.Next == null) break; //We're done; can't consolidate further
                    MemoryBlock nextBlock = node.Next.Value;
                    // The free block now touches another free block, so they merge and go back
                    // into FreeList by the new size. Example: free at 16 size 8, used at 24 size
                    // 16 and free at 40 size 24 end as used at 16 and free at 32 size 32, which is
                    // last and ends the loop.
                    if (!nextBlock.InUse)
                    {
                        FreeList.Remove(usedBlock.FreeListNode);
                        FreeList.Remove(nextBlock.FreeListNode);
                        AdjacentList.Remove(node.Next);
                        usedBlock.Size = usedBlock.Size + nextBlock.Size;
                        ReturnFreeBlock(usedBlock);
                    }
                }
            }
        }
        #endregion
        #region public methods (required for IEnumerable, IList, etc...)
        /// <summary>
        /// Allocation comes first, so a failed allocation leaves List unchanged.
        /// </summary>
        public void Add(MemorySegment segment)
        {
            ConfigureSegment(segment);
            List.Add(segment);
        }
        public int Add(object value)
        {
            Add((MemorySegment)value);
            return (List.Count - 1);
        }
        /// <summary>
        /// If one segment fails, the segments before it stay added and allocated.
        /// </summary>
        public void AddRange(IEnumerable<MemorySegment> segments)
        {
            foreach (MemorySegment seg in segments)
            {
                Add(seg);
            }
        }
        /// <summary>
        /// Rebuilds the lists without ReturnUsedBlock. The segments are only marked unconfigured,
        /// so they can be added again.
        /// </summary>
        public void Clear()
        {
            foreach (MemorySegment seg in List)
            {
                seg.Configured = false;
            }
            List.Clear();
            AdjacentList.Clear();
            FreeList.Clear();
            InitializeLists();
        }
        public bool Contains(MemorySegment segment)
        {
            return List.Contains(segment);
        }
        public bool Contains(object value)
        {
            return Contains((MemorySegment)value);
        }
        public void CopyTo(MemorySegment[] array, int arrayIndex)
        {
            List.CopyTo(array, arrayIndex);
        }
        public void CopyTo(Array array, int arrayIndex)
        {
            List.CopyTo((MemorySegment[])array, arrayIndex);
        }
        public IEnumerator<MemorySegment> GetEnumerator()
        {
            return List.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return List.GetEnumerator();
        }
        public int IndexOf(MemorySegment segment)
        {
            return List.IndexOf(segment);
        }
        public int IndexOf(object value)
        {
            return IndexOf((MemorySegment)value);
        }
        public void Insert(int index, MemorySegment segment)
        {
            ConfigureSegment(segment);
            List.Insert(index, segment);
        }
        public void Insert(int index, object value)
        {
            Insert(index, (MemorySegment)value);
        }
        public bool Remove(MemorySegment segment)
        {
            // The block is freed only if the segment was in this list.
            if (List.Remove(segment))
            {
                segment.Configured = false;
                this.ReturnUsedBlock(segment.Block);
                return true;
            }
            return false;
        }
        public void Remove(object value)
        {
            Remove((MemorySegment)value);
        }
        public void RemoveAt(int index)
        {
            // The segment is read before removal because its block must still be freed afterwards.
            MemorySegment segment = List[index];
            List.RemoveAt(index);
            segment.Configured = false;
            this.ReturnUsedBlock(segment.Block);
        }
        #endregion
    }
    #region public helper classes
    ///<summary>
    /// A named sequence of playback actions.  This class corresponds to the playback.sequence[] 
    /// elements in the Moonstone device driver.
    /// </summary>
    public class Sequence
    {
        #region class members
        FieldList m_FieldList;
        int m_RepeatCount;
        int m_NextSequence;
        int m_Marks;
        bool m_TriggeredAdvance;
        bool m_Abort;
        internal int FieldAddress;
        #endregion
        #region public methods
        public Sequence()
        {
            m_FieldList = new FieldList();
        }
        public Sequence(FieldList fieldList, int marks, int nextSeq = 0, int repeat = 1)
            : this()
        {
            // A null fieldList keeps the empty list from this(), so FieldList is never null.
            if (fieldList != null) m_FieldList = fieldList;
            // The constructors store marks as given; only the Marks setter masks it.
            m_Marks = marks;
            m_NextSequence = nextSeq;
            m_RepeatCount = repeat;
        }
        public Sequence(FieldList fieldList, int marks, int next, int repeatCount, bool triggeredAdvance)
            : this()
        {
            if (fieldList != null) m_FieldList = fieldList;
            m_Marks = marks;
            m_NextSequence = next;
            m_RepeatCount = repeatCount;
            m_TriggeredAdvance = triggeredAdvance;
        }
        public Sequence(FieldList fieldList, int marks, int next, int repeatCount, bool triggeredAdvance, bool abort)
            : this()
        {
            if (fieldList != null) m_FieldList = fieldList;
            m_Marks = marks;
            m_NextSequence = next;
            m_RepeatCount = repeatCount;
            m_TriggeredAdvance = triggeredAdvance;
            m_Abort = abort;
        }
        #endregion
        #region public properties
        /// <summary>
        /// If this flag is true, the currently-playing signal will be aborted immediately in
        /// response to a sequence advance or stop command.
        /// </summary>
        public bool Abort
        {
            get { return m_Abort; }
            set { m_Abort = value; }
        }
        /// <summary>
        /// A 4-bit integer that represents the state of the 4 marker outputs during this sequence.
        /// The 4 bits in this integer (from lsb to msb) correspond to the 4 marker outputs.
        /// </summary>
        public int Marks
        {
            get { return m_Marks; }
            // Bits above the low four are dropped: 0x1A becomes 0x0A.
            set { m_Marks = value & 0x0F; }
        }
        /// <summary>
        /// The sequence that directly follows this sequence.
        /// </summary>
        public int NextSequence
        {
            get { return m_NextSequence; }
            set { m_NextSequence = value; }
        }
        /// <summary>
        /// The number of times to play this sequence before advancing on to the next 
        /// sequence.
        /// </summary>
        public int RepeatCount
        {
            get { return m_RepeatCount; }
            set { m_RepeatCount = value; }
        }
        /// <summary>
        /// Determines if this sequence advances on a trigger after each iteration or waits for 
        /// one trigger to start but lets the sequence play back without requiring further 
        /// triggers.
        /// </summary>
        public bool TriggeredAdvance
        {
            get { return m_TriggeredAdvance; }
            set { m_TriggeredAdvance = value; }
        }
        /// <summary>
        /// The list of signals to play during this sequence.
        /// </summary>
        public FieldList FieldList { get { return m_FieldList; } }
        #endregion
    }
    #endregion

    /// <summary>
    /// Adds no members to List&lt;Sequence&gt;.
    /// </summary>
    public class SequenceList : List<Sequence>
    {
        #region Constructor
        public SequenceList() : base() { }
        #endregion
    }
}
