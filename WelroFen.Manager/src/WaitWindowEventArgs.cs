/*
 * Carries a wait window, an argument list supplied at construction and a settable result, so a
 * handler receiving the event can read its inputs and pass a result back.
 */
using System;
using System.Collections.Generic;

namespace WelroFen.Manager
{
    public class WaitWindowEventArgs: EventArgs
    {
        private WaitWindow _Window;
        private List<Object> _Arguments;
        private Object _Result;

        public WaitWindowEventArgs(WaitWindow GUI, List<Object> args)
        {
            this._Window = GUI;
            this._Arguments = args;
        }

        public WaitWindow Window
        {
            get { return this._Window; }
        }

        public List<Object> Arguments
        {
            get { return this._Arguments; }
        }

        public Object Result
        {
            get { return this._Result; }
            set { this._Result = value; }
        }
    }
}
