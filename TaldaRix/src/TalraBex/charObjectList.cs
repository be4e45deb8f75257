namespace TalraBex
{
    /// <summary> List class for holding Characters as CharObjects Objects /// </summary>
    class charObjectList
    {
        private charObjectListNode firstNode;
        private charObjectListNode lastNode;
        private string Name;

        public charObjectList(string listName)
        {
            Name = listName;
            firstNode = lastNode = null;
        }

        public charObjectList() :  this("charObjectList")
        {
        }

        public charObjectListNode First()
        {
            return firstNode;
        }

        public charObjectListNode Last()
        {
            return lastNode;
        }

        //Insert a CharObject at the end of the list
        public void AddLast(CHAROBJECT insertItem)    
        {    
            if (IsEmpty())
            {
                firstNode = lastNode = new charObjectListNode(insertItem);
            }
            else
            {
                lastNode = lastNode.Next = new charObjectListNode(insertItem);
            }

            return;
        }

        //Insert a CharObject at the beginning of the list
        public void AddFirst(CHAROBJECT insertItem)    
        {    
            if (IsEmpty())
            {
                firstNode = lastNode = new charObjectListNode(insertItem);
            }
            else
            {
                firstNode = new charObjectListNode(insertItem, firstNode);
            }
            
            return;
        }

        //Remove a CharObject from the front of the list
        public CHAROBJECT RemoveFromFront()
        {
            if (IsEmpty())    // throw exception if List is empty
            {
                throw new EmptyListException(Name);
            }

            CHAROBJECT removeItem = firstNode.Data;  // retrieve data being removed

            //Assign to firstNode the next node from the list
            if (firstNode == lastNode)
            {
                firstNode = lastNode = null;
            }
            else
            {
                firstNode = firstNode.Next;
            }

            return removeItem;  // return removed node data
        }

        //Remove a CharObject from the end of the list
        public CHAROBJECT RemoveFromBack()
        {
            if (IsEmpty())
            {
                throw new EmptyListException(Name);
            }

            CHAROBJECT removeItem = lastNode.Data;

            if (firstNode == lastNode)
            {
                firstNode = lastNode = null;
            }
            else
            {
                charObjectListNode current = firstNode;

                //Loop while current.Next does not reference lastNode
                while (current.Next != lastNode)
                {
                    current = current.Next;
                }

                lastNode = current;
                current.Next = null;
            }

            return removeItem;
        }

        public bool IsEmpty()
        {    
            return firstNode == null;
        }    
    }

    class charObjectListNode
    {
        public charObjectListNode(CHAROBJECT dataValue) : this(dataValue, null)
        {
        }

        public charObjectListNode(CHAROBJECT dataValue, charObjectListNode nextNode)
        {
            Data = dataValue;
            Next = nextNode;
        }

        public CHAROBJECT Data { get; set; }
        public charObjectListNode Next { get; set; }
    }
}
