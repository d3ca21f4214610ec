/*
 * Keeps one shared debug-output object that is created on the first read of Instance and then
 * reused.
 */
using System;

namespace PPTZS
{
    public class PPTDebug
    {
        static PPTDebug _debug;

        public static PPTDebug Instance
        {
            get
            {
                if (_debug == null)
                {
                    _debug = new PPTDebug();
                }
                return _debug;
            }
        }

        FrmDebug f;

        public void output(String msg)
        {
        }
    }
}
