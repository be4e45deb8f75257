using System;

namespace TalraBex
{
    class charStrctList
    {
        private charStrctListNode firstNode;
        private charStrctListNode lastNode;
        private string Name;

        // Constructor creates an empty charStrctList with 
        // the specified listName
        public charStrctList(string listName)
        {
            Name = listName;
            firstNode = lastNode = null;
        }

        // Constructor creates an empty charStrctList with 
        // the default "charStrctList" listName
        public charStrctList() : this("charStrctList")
        {
        }

        // Returns firstNode of list
        internal charStrctListNode First()
        {
            return firstNode;
        }

        charStrctListNode Last()
        {
            return lastNode;
        }

        // Insert a new item at the end of the list
        internal void AddLast(CHARSTRCT insertItem)
        {
            if (IsEmpty())
            {
                firstNode = lastNode = new charStrctListNode(insertItem);
            }
            else
            {
                lastNode = lastNode.Next = new charStrctListNode(insertItem);

            }
        }

        // Insert a new item at the front of the list
        void AddFirst(CHARSTRCT insertItem)
        {
            if (IsEmpty())
            {
                firstNode = lastNode = new charStrctListNode(insertItem);
            }
            else
            {
                firstNode = new charStrctListNode(insertItem, firstNode);
            }
        }

        // Remove first node from list
        CHARSTRCT RemoveFromFront()
        {
            if (IsEmpty())
            {
                throw new EmptyListException(Name);
            }
            CHARSTRCT removeItem = firstNode.Data;

            // reset references if list contains only one item
            if (firstNode == lastNode)
            {
                firstNode = lastNode = null;
            }
            else
            {
                firstNode = firstNode.Next;
            }
            return removeItem;     // return removed item
        }

        // Remove last node from list
        CHARSTRCT RemoveFromBack()
        {
            if (IsEmpty())
            {
                throw new EmptyListException(Name);
            }

            CHARSTRCT removeItem = lastNode.Data;

            // reset references if list contains only one item
            if (firstNode == lastNode)
            {
                firstNode = lastNode = null;
            }
            else
            {
                charStrctListNode current = firstNode;

                // loop while current node is not lastNode
                while (current.Next != lastNode)
                {
                    current = current.Next;
                }

                lastNode = current; // new last node
                current.Next = null;
            }
            return removeItem;  // return removed item
        }

        // Is List Empty
        public bool IsEmpty()
        {
            return firstNode == null;
        }

    }
}
