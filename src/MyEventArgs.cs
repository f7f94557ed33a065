/*
 * Event data type deriving from EventArgs that carries no extra values.
 */
using System;

namespace RalveLix
{
    public class MyEventArgs : EventArgs
    {
        public MyEventArgs()
        {

        }
    }
}
