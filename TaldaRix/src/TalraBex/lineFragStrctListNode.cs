namespace TalraBex
{
    class lineFragStrctListNode
    {
        public LINEFRAGSTRCT Data { get; set; }
        public lineFragStrctListNode Next { get; set; }

        // Creates lineFragStrctListNode that refers to 'dataValue' and is last node in list
        public lineFragStrctListNode(LINEFRAGSTRCT dataValue) : this(dataValue, null)
        {
        }

        // Creates lineFragStrctListNode that refers to dataValue and to next lineFragStrctListNode
        public lineFragStrctListNode(LINEFRAGSTRCT dataValue, lineFragStrctListNode nextNode)
        {
            Data = dataValue;
            Next = nextNode;
        }

    }
}
