namespace TalraBex
{
    class charStrctListNode
    {
        public CHARSTRCT Data { get; set; }
        public charStrctListNode Next { get; set; }

        // Creates charStrctListNode that refers to 'dataValue' and is last node in list
        public charStrctListNode(CHARSTRCT dataValue) : this(dataValue, null)
        {
        }

        // Creates charStrctListNode that refers to dataValue and to next charStrctListNode
        public charStrctListNode(CHARSTRCT dataValue, charStrctListNode nextNode)
        {
            Data = dataValue;
            Next = nextNode;
        }
    }
}
