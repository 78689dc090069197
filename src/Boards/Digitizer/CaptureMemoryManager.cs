/*
 * Manages capture memory as a binary buddy allocator in which every block size is a power of two
 * stored as its log2. Each segment it hands out pairs a data block with a slot in a tag region
 * carved from the same memory. Every block sits in one address-ordered adjacency list, and each
 * free block also sits in the free list for its log size, sorted by address. Allocation takes the
 * lowest-address block of the smallest large-enough size and splits off the excess; freeing merges
 * a block with its free buddy for as long as possible. A single fixed fast-capture segment is
 * handed out separately through a flag, and Initialize, run by the constructor, resets all state.
 */
using System.Collections.Generic;

using Agilent.ModularInstruments.M9214.MoonstoneAPI;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    /// <summary>
    /// One buddy block whose Size is a log2 value; each block owns its own list nodes so it can be
    /// unlinked from the adjacency and free lists without a search.
    /// </summary>
    internal class CaptureMemoryBlock
    {
        internal LinkedListNode<CaptureMemoryBlock> AdjacentListNode;
        internal LinkedListNode<CaptureMemoryBlock> FreeListNode;
        
        internal uint Address;
        internal int Size;
        internal bool InUse;

        internal CaptureMemoryBlock(uint address, int size)
        {
            Address = address;
            Size = size;
            this.AdjacentListNode = new LinkedListNode<CaptureMemoryBlock>(this);
            FreeListNode = new LinkedListNode<CaptureMemoryBlock>(this);
        }
    }

    /// <summary>
    /// Region handed to a caller; when built from a block it copies the block's address and log
    /// size, and Block links back so Free can return the block.
    /// </summary>
    public class CaptureMemorySegment
    {
        public CaptureMemorySegment(uint address, int logSize)
        {
            this.Address = address;
            this.LogSize = logSize;
        }

        internal CaptureMemorySegment(CaptureMemoryBlock block)
        {
            this.Block = block;
            Address = block.Address;
            LogSize = block.Size;
        }

        public uint Address { get; set; }

        internal CaptureMemoryBlock Block { get; set; }

        public int LogSize { get; set; }

        public CaptureMemoryType MemoryType { get; set; }

        /// <summary>
        /// Size in address units from the log size, e.g. LogSize 11 gives 2048.
        /// </summary>
        public int Size {get { return 1 << this.LogSize; }}

        public uint TagAddress { get; set; }

        public int TagLogSize { get; set; }
    }

    public class CaptureMemoryManager
    {
        const int maxLogSize = 30;
        const int minLogSize = 2;
        
        const int m_minTags = 2048;
        const int m_tagSizeWords = 8;
       
        /// <summary>
        /// Holds all blocks, free or in use, in ascending address order, so a block's buddy can
        /// only be its immediate neighbour.
        /// </summary>
        LinkedList<CaptureMemoryBlock> AdjacentList;
        /// <summary>
        /// Indexed by log size; each list holds the free blocks of that size sorted by address.
        /// </summary>
        LinkedList<CaptureMemoryBlock>[] FreeLists;

        List<CaptureMemorySegment> AllocatedSegmentList;
        /// <summary>
        /// Addresses of unused tag slots; allocation takes from the end.
        /// </summary>
        internal List<uint> FreeTagList;

        /// <summary>
        /// A log2 size, not a count: it seeds the initial block and indexes FreeLists, so it must
        /// lie between minLogSize and maxLogSize.
        /// </summary>
        internal int MemorySize;

        bool m_fastCapInUse;
        CaptureMemorySegment m_fastCapSegment;

        int m_tagLogSize;
        int m_tagCount;

        internal CaptureMemoryManager(int memorySize)
        {
            MemorySize = memorySize;
            // The fast-capture segment is fixed at address 0 with log size 11 and has no Block or
            // tag, so Free only clears the in-use flag for it.
            m_fastCapSegment = new CaptureMemorySegment(0, 11);
            m_fastCapSegment.MemoryType = CaptureMemoryType.FastCap;
            Initialize(m_tagSizeWords, m_minTags);
        }

        public int FreeSpace
        {
            get
            {
                int sum = 0;
                for (int i = minLogSize; i <= maxLogSize; i++)
                {
                    foreach (CaptureMemoryBlock mb in FreeLists[i])
                    {
                        // Size is a log value, so each free block adds 2^Size and the sum is in
                        // address units.
                        sum += 1 << mb.Size;
                    }
                }
                return sum;
            }
        }

        public int MaxFreeBlock
        {
            get
            {
                // Scans from the largest log size down; the first non-empty list gives the answer,
                // e.g. 1 << 12 = 4096, or 0 when nothing is free.
                for (int i = maxLogSize; i >= minLogSize; i--)
                {
                    if (FreeLists[i].Count != 0) return 1 << i;
                }
                return 0;
            }
        }

        public int TagSizeWords
        {
            get { return m_tagSizeWords; }
        }

        public CaptureMemorySegment Allocate(uint minSize, CaptureMemoryType memoryType)
        {
            CaptureMemorySegment segment;
            if (memoryType == CaptureMemoryType.DataMemory)
            {
                int logsize = Utility.Log2Ceiling(minSize);
                segment = Allocate(logsize);
            }
            else
            {
                // Any non-data type gets the one fast-capture segment if it is free; while it is
                // taken, further requests return null until Free clears the flag.
                segment = (m_fastCapInUse) ? null : m_fastCapSegment;
                m_fastCapInUse = true;
            }
            if (segment != null)
            {
                // Only segments in this list are honoured by Free.
                AllocatedSegmentList.Add(segment);
            }
            return segment;
        }

        private CaptureMemorySegment Allocate(int logSize)
        {
            // expand tag region if empty
            if (FreeTagList.Count == 0) AllocateTags(m_tagCount);
            // The refill asks for m_tagCount more slots, doubling the pool; if that fails the list
            // is still empty, the index is -1 and null is returned.
            int tagAddressIndex = FreeTagList.Count - 1;
            if (tagAddressIndex < 0) return null;
            

            // allocate a region in video ram for the capture data
            CaptureMemoryBlock block = GetFreeBlock(logSize);
            // The tag is removed only after the block succeeds, so a failed block allocation
            // leaves the tag list unchanged.
            if (block == null) return null;

            // allocate a region in the tag memory, if available
            CaptureMemorySegment segment = new CaptureMemorySegment(block);
            segment.TagAddress = FreeTagList[tagAddressIndex];
            FreeTagList.RemoveAt(tagAddressIndex);
            segment.TagLogSize = m_tagLogSize;
            return segment;
        }

        /// <summary>
        /// Carves one block holding a power-of-two number of tag slots and pushes their addresses,
        /// e.g. m_tagLogSize 3 and logcount 11 give a block of log size 14 split into 2048 slots 8
        /// units apart. Returns false, adding nothing, when no block is large enough.
        /// </summary>
        private bool AllocateTags(int tagCount)
        {
            int logcount = Utility.Log2Ceiling((uint)tagCount);
            tagCount = 1 << logcount;
            int logsize = m_tagLogSize + logcount;
            CaptureMemoryBlock block = GetFreeBlock(logsize);
            if (block == null)
            {
                return false;
            }
            else
            {
                uint address = block.Address;
                for (int i = 0; i < tagCount; i++)
                {
                    FreeTagList.Add(address);
                    address += (uint)(1 << m_tagLogSize);
                }
                m_tagCount += tagCount;
                return true;
            }
        }

        public void Free(CaptureMemorySegment segment)
        {
            // Segments not in the list, including repeats and those from before the last
            // Initialize, are ignored.
            if (AllocatedSegmentList.Remove(segment))
            {
                if (segment.MemoryType == CaptureMemoryType.FastCap)
                {
                    m_fastCapInUse = false;
                }
                else
                {
                    if (segment.Block != null && segment.Block.InUse) ReturnBlock(segment.Block);
                    // The tag slot goes back to the free list even when Block has been cleared.
                    FreeTagList.Add(segment.TagAddress);
                }
            }
        }

        public void Initialize(int tagSize, int tagCount)        
        {
            // allow any segments that are currently allocated to be freed
            if (AllocatedSegmentList != null)
            {
                // Clearing Block stops old segments from returning blocks into the new lists;
                // since the list is also replaced, Free no longer finds them.
                foreach (CaptureMemorySegment segment in AllocatedSegmentList)
                {
                    segment.Block = null;
                }
            }
            
            AllocatedSegmentList = new List<CaptureMemorySegment>();
            AdjacentList = new LinkedList<CaptureMemoryBlock>();
            // Sized maxLogSize + 1 so it can be indexed directly by log size; entries below
            // minLogSize stay null.
            FreeLists = new LinkedList<CaptureMemoryBlock>[maxLogSize + 1];
            for (int i = minLogSize; i <= maxLogSize; i++)
            {
                FreeLists[i] = new LinkedList<CaptureMemoryBlock>();
            }

            CaptureMemoryBlock mb = new CaptureMemoryBlock(0, MemorySize);
            AdjacentList.AddFirst(mb);
            // AddFirst with a value creates a new node, so the block's node fields are repointed
            // at the nodes now in the lists; later Remove and AddAfter calls need those exact
            // nodes.
            mb.AdjacentListNode = AdjacentList.First;
            FreeLists[MemorySize].AddFirst(mb);
            mb.FreeListNode = FreeLists[MemorySize].First;
            

            m_tagCount = 0;
            m_fastCapInUse = false;
            m_tagLogSize = Utility.Log2Ceiling((uint)tagSize);
            FreeTagList = new List<uint>(tagCount);

            AllocateTags(tagCount);
        }

        /// <summary>
        /// Takes the first (lowest-address) block from the smallest non-empty free list of at least
        /// the requested log size, marks it in use and splits off any excess; returns null when no
        /// list up to MemorySize has a block.
        /// </summary>
        private CaptureMemoryBlock GetFreeBlock(int size)
        {
            CaptureMemoryBlock mb = null;
            int i;
            // If FreeLists for size is empty, move to next larger block size and check.
            // Continue until non-empty or end of list.
            for (i = size; FreeLists[i].Count == 0; )
            {
                if (++i > MemorySize) return null;
            }
            
            mb = FreeLists[i].First.Value;
            FreeLists[i].RemoveFirst();
            mb.InUse = true;
            if (i > size)
            {
                ResizeBlock(mb, size);
            }
            return mb;
        }

        /// <summary>
        /// Halves the block once per step of size difference, keeping the lower half and freeing
        /// each upper half as a new block placed right after it. E.g. a size-10 block at 0 cut to 7
        /// frees blocks at 512 (size 9), 256 (8) and 128 (7), leaving the adjacency order 0, 128,
        /// 256, 512.
        /// </summary>
        private void ResizeBlock(CaptureMemoryBlock block, int newSize)
        {
            for (int count = block.Size - newSize, i = 0; i < count; i++)
            {
                block.Size--;
                CaptureMemoryBlock newBlock = new CaptureMemoryBlock(block.Address + (uint)(1 << block.Size), block.Size);
                AdjacentList.AddAfter(block.AdjacentListNode, newBlock.AdjacentListNode);
                if (i != 0)
                {
                    AddToFreeList(newBlock);
                }
                else
                {
                    // The first upper half goes through ReturnBlock; its address is not aligned to
                    // the next size and its lower neighbour is in use, so no merge happens and it
                    // just lands in the free list.
                    ReturnBlock(newBlock);
                }
            }
        }

        /// <summary>
        /// Inserts before the first block with a higher address, keeping the list ascending so
        /// GetFreeBlock takes the lowest address.
        /// </summary>
        private void AddToFreeList(CaptureMemoryBlock block)
        {
            LinkedList<CaptureMemoryBlock> freeList = FreeLists[block.Size];
            if (freeList.Count == 0)
            {
                freeList.AddFirst(block.FreeListNode);
            }
            else
            {
                LinkedListNode<CaptureMemoryBlock> currentnode = freeList.First;
                while (true)
                {
                    if (currentnode.Value.Address > block.Address)
                    {
                        freeList.AddBefore(currentnode, block.FreeListNode);
                        break;
                    }
                    if (currentnode.Next == null)
                    {
                        freeList.AddAfter(currentnode, block.FreeListNode);
                        break;
                    }
                    currentnode = currentnode.Next;
                }
            }
        }

        private bool AddressAligned(uint address, int size)
        {
            // True when the address is a multiple of 2^size, e.g. 256 with size 9 gives 256 & 511
            // = 256, so false.
            return (address & ((1 << size) - 1)) == 0;
        }

        /// <summary>
        /// Coalesces a freed block with a neighbour of equal size that is free, counting it as the
        /// buddy only if the lower block of the pair is aligned to twice the size; e.g. free size-7
        /// blocks at 0 and 128 merge into size 8 at 0, but 128 and 256 never merge.
        /// </summary>
        private void ReturnBlock(CaptureMemoryBlock block)
        {
            bool done;
            LinkedListNode<CaptureMemoryBlock> current = block.AdjacentListNode;
            do
            {
                done = true;
                if (current.Previous != null)
                {
                    CaptureMemoryBlock prevBlock = current.Previous.Value;
                    if (!prevBlock.InUse && prevBlock.Size == block.Size && AddressAligned(prevBlock.Address,  block.Size + 1))
                    {
                        FreeLists[block.Size].Remove(prevBlock.FreeListNode);
                        AdjacentList.Remove(prevBlock.AdjacentListNode);
                        // The previous neighbour is the lower buddy, so the block takes its
                        // address as it grows.
                        block.Address = prevBlock.Address;
                        block.Size++;
                        done = false;
                    }
                }

                if (current.Next != null)
                {
                    CaptureMemoryBlock nextBlock = current.Next.Value;
                    if (!nextBlock.InUse && nextBlock.Size == block.Size && AddressAligned(block.Address, block.Size + 1))
                    {
                        FreeLists[block.Size].Remove(nextBlock.FreeListNode);
                        AdjacentList.Remove(current.Next);
                        block.Size++;
                        done = false;
                    }
                }
            } while (!done);
            block.InUse = false;
            AddToFreeList(block);
        }
    }        
}
