using System;

namespace TalraBex
{
    class lineFragStrctList
    {
        private lineFragStrctListNode firstNode;
        private lineFragStrctListNode lastNode;
        private string Name;

        // Constructor creates an empty lineFragStrctList with
        // the specified listName
        public lineFragStrctList(string listName)
        {
            Name = listName;
            firstNode = lastNode = null;
        }

        // Constructor creates an empty lineFragStrctList with 
        // the default "lineFragStrctList" listName
        public lineFragStrctList() : this("lineFragStrctList")
        {
        }

        // Returns firstNode of list
        internal lineFragStrctListNode First()
        {
            return firstNode;
        }
        internal lineFragStrctListNode Last()
        {
            return lastNode;
        }

        // Insert a new item at the end of the list
        internal void AddFirst(LINEFRAGSTRCT insertItem)
        {
            if (IsEmpty())
            {
                firstNode = lastNode = new lineFragStrctListNode(insertItem);
            }
            else
            {
                lastNode = lastNode.Next = new lineFragStrctListNode(insertItem);
            }
        }
        // Insert a new item at the front of the list
        internal void AddLast(LINEFRAGSTRCT insertItem)
        {
            if (IsEmpty())
            {
                firstNode = lastNode = new lineFragStrctListNode(insertItem);
            }
            else
            {
                firstNode = new lineFragStrctListNode(insertItem, firstNode);
            }
        }

        // Remove item at the front of the list
        LINEFRAGSTRCT RemoveFromFront()
        {
            if (IsEmpty())
            {
                throw new EmptyListException(Name);
            }

            LINEFRAGSTRCT removeItem = firstNode.Data;

            // reset references if list contains only one item
            if ((System.Object)firstNode == (System.Object)lastNode)
            {
                firstNode = lastNode = null;
            }
            else
            {
                firstNode = firstNode.Next;
            }
            return removeItem;     // return removed item
        }

        // Remove item at the end of the list
        LINEFRAGSTRCT RemoveFromBack()
        {
            if (IsEmpty())
            {
                throw new EmptyListException(Name);
            }

            LINEFRAGSTRCT removeItem = lastNode.Data;

            // reset references if list contains only one item
            if ((System.Object)firstNode == (System.Object)lastNode)
            {
                firstNode = lastNode = null;
            }
            else
            {
                lineFragStrctListNode current = firstNode;

                // loop while current node is not lastNode
                while ((System.Object)current.Next != (System.Object)lastNode)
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
