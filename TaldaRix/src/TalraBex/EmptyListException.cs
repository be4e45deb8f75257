using System;

namespace TalraBex
{
    class EmptyListException : Exception
    {
        /// <summary>
        /// ctor
        /// </summary>
        public EmptyListException() : base("The list is empty.")
        {
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="name"></param>
        public EmptyListException(string name) : base("The " + name + " is empty.")
        {
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="inner"></param>
        public EmptyListException(string exception, Exception inner) :  base(exception, inner)
        {
        }
    }
}
