namespace TalraBex
{
    class wordStrctListNode
    {
        public WORDSTRCT Data { get; set; }
        public wordStrctListNode Next { get; set; }

        // Creates wordStrctListNode that refers to 'dataValue' and is last node in list
        public wordStrctListNode(WORDSTRCT dataValue) : this(dataValue, null)
        {
        }

        // Creates wordStrctListNode that refers to dataValue and to next wordStrctListNode
        public wordStrctListNode(WORDSTRCT dataValue, wordStrctListNode nextNode)
        {
            Data = dataValue;
            Next = nextNode;
        }

    }
}
