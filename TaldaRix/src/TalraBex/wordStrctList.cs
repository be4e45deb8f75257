using System;

namespace TalraBex
{
    class wordStrctList
    {
        private wordStrctListNode firstNode;
        private wordStrctListNode lastNode;
        private string Name;

        // Constructor creates an empty wordStrctList with 
        // the specified listName
        public wordStrctList(string listName)
        {
            Name = listName;
            firstNode = lastNode = null;
        }

        // Constructor creates an empty wordStrctList with 
        // the default "wordStrctList" listName
        public wordStrctList() : this("wordStrctList")
        {
        }

        // Returns firstNode of list
        internal wordStrctListNode First()
        {
            return firstNode;
        }

        internal wordStrctListNode Last()
        {
            return lastNode;
        }

        // Insert a new item at the end of the list
        internal void AddLast(WORDSTRCT insertItem)
        {
            if (IsEmpty())
            {
                firstNode = lastNode = new wordStrctListNode(insertItem);
            }
            else
            {
                lastNode = lastNode.Next = new wordStrctListNode(insertItem);

            }
        }

        // Insert a new item at the front of the list
        internal void AddFirst(WORDSTRCT insertItem)
        {
            if (IsEmpty())
            {
                firstNode = lastNode = new wordStrctListNode(insertItem);
            }
            else
            {
                firstNode = new wordStrctListNode(insertItem, firstNode);
            }
        }

        // Remove first node from list
        WORDSTRCT RemoveFromFront()
        {
            if (IsEmpty())
            {
                throw new EmptyListException(Name);
            }
            WORDSTRCT removeItem = firstNode.Data;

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

        WORDSTRCT RemoveFromBack()
        {
            if (IsEmpty())
            {
                throw new EmptyListException(Name);
            }

            WORDSTRCT removeItem = lastNode.Data;

            // reset references if list contains only one item
            if (firstNode == lastNode)
            {
                firstNode = lastNode = null;
            }
            else
            {
                wordStrctListNode current = firstNode;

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

        public bool IsEmpty()
        {
            return firstNode == null;
        }

    }
}
