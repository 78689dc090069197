/*
 * Represents one contiguous memory range by start address and size, with an in-use flag and its
 * own node for each of two linked lists, so one block can sit in both lists at once.
 */
using System.Collections.Generic;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    internal class MemoryBlock
    {
        internal LinkedListNode<MemoryBlock> AdjacentListNode;
        internal LinkedListNode<MemoryBlock> FreeListNode;

        internal int Address;
        internal int Size;
        internal bool InUse;

        internal MemoryBlock(int address, int size)
        {
            Address = address;
            Size = size;
            AdjacentListNode = new LinkedListNode<MemoryBlock>(this);
            FreeListNode = new LinkedListNode<MemoryBlock>(this);
        }
    }
}
