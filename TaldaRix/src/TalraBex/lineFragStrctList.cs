/*
 * Keeps LINEFRAGSTRCT values in a singly linked chain of lineFragStrctListNode objects, tracked by
 * a head and a tail reference. Items can be added at either end and removed from either end, and
 * removing from an empty list throws EmptyListException carrying the list's name.
 */
namespace TalraBex
{
    /// <summary>
    /// firstNode and lastNode are both null exactly when the list is empty, and the tail node's
    /// Next stays null.
    /// </summary>
    class lineFragStrctList
    {
        /// <summary>
        /// Internal so code in the same assembly can walk the chain from the head through Next.
        /// </summary>
        internal lineFragStrctListNode firstNode;
        
        private lineFragStrctListNode lastNode;

        private string Name;
        
        public lineFragStrctList(string listName)
        {
            Name = listName;
            firstNode = lastNode = null;
        }
        public lineFragStrctList() : this("lineFragStrctList") { }
        
        internal lineFragStrctListNode First() { return firstNode; }
        
        private lineFragStrctListNode Last() { return lastNode; }

        /// <summary>
        /// Links the new node after the current tail and moves lastNode onto it, so repeated calls
        /// keep the order of insertion.
        /// </summary>
        internal void AddLast(LINEFRAGSTRCT insertItem)
        {
            if (IsEmpty())
                firstNode = lastNode = new lineFragStrctListNode(insertItem);
            else
                lastNode = lastNode.Next = new lineFragStrctListNode(insertItem);
        }

        /// <summary>
        /// Puts the new node in front of the current head; the tail only changes when the list was
        /// empty.
        /// </summary>
        internal void AddFirst(LINEFRAGSTRCT insertItem)
        {
            if (IsEmpty())
                firstNode = lastNode = new lineFragStrctListNode(insertItem);
            else
                firstNode = new lineFragStrctListNode(insertItem, firstNode);
        }
        private LINEFRAGSTRCT RemoveFromFront()
        {
            if (IsEmpty())
                throw new EmptyListException(Name);

            LINEFRAGSTRCT removeItem = firstNode.Data;

            // A single node is both head and tail, so both references are cleared together to
            // restore the empty state.
            if (firstNode == lastNode)
                firstNode = lastNode = null;
            else
                firstNode = firstNode.Next;

            return removeItem;
        }
        private LINEFRAGSTRCT RemoveFromBack()
        {
            if (IsEmpty())
                throw new EmptyListException(Name);

            LINEFRAGSTRCT removeItem = lastNode.Data;

            if (firstNode == lastNode)
                firstNode = lastNode = null;
            else
            {
                // Nodes hold no back link, so the node before the tail is found by walking from
                // the head, costing time proportional to the list length.
                lineFragStrctListNode current = firstNode;

                while (current.Next != lastNode)
                    current = current.Next;
                lastNode = current;
                // Cutting this link makes the new tail end the chain.
                current.Next = null;
            }
            return removeItem;
        }
        public bool IsEmpty()
        {
            return firstNode == null;
        }

    }
}
