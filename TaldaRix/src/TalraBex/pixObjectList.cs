namespace TalraBex
{
    /// <summary> List class for holding Pixels as PixObjects Objects /// </summary>
    class pixObjectList
    {
        private pixObjectListNode firstNode;
        private pixObjectListNode lastNode;
        private string Name;

        public pixObjectList(string listName)
        {
            Name = listName;
            firstNode = lastNode = null;
        }

        public pixObjectList() :  this("pixObjectList")
        {
        }

        public pixObjectListNode First()
        {
            return firstNode;
        }

        public pixObjectListNode Last()
        {
            return lastNode;
        }

        //Insert a PixObject at the end of the list
        public void AddLast(PIXOBJECT insertItem)    
        {    
            if (IsEmpty())
            {
                firstNode = lastNode = new pixObjectListNode(insertItem);
            }
            else
            {
                lastNode = lastNode.Next = new pixObjectListNode(insertItem);
            }

            return;
        }

        //Insert a PixObject at the beginning of the list
        public void AddFirst(PIXOBJECT insertItem)    
        {    
            if (IsEmpty())
            {
                firstNode = lastNode = new pixObjectListNode(insertItem);
            }
            else
            {
                firstNode = new pixObjectListNode(insertItem, firstNode);
            }
            
            return;
        }

        //Remove a PixObject from the front of the list
        public PIXOBJECT RemoveFromFront()
        {
            if (IsEmpty())    // throw exception if List is empty
            {
                throw new EmptyListException(Name);
            }

            PIXOBJECT removeItem = firstNode.Data;  // retrieve data being removed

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

        //Remove a PixObject from the end of the list
        public PIXOBJECT RemoveFromBack()
        {
            if (IsEmpty())
            {
                throw new EmptyListException(Name);
            }

            PIXOBJECT removeItem = lastNode.Data;

            if (firstNode == lastNode)
            {
                firstNode = lastNode = null;
            }
            else
            {
                pixObjectListNode current = firstNode;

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

    class pixObjectListNode
    {
        public pixObjectListNode(PIXOBJECT dataValue) : this(dataValue, null)
        {
        }

        public pixObjectListNode(PIXOBJECT dataValue, pixObjectListNode nextNode)
        {
            Data = dataValue;
            Next = nextNode;
        }

        public PIXOBJECT Data { get; private set; }
        public pixObjectListNode Next { get; set; }
    }
}
