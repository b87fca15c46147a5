/*
 * Message-only exception types; Form1.program catches RxError and TxError per block as warnings
 * and retries.
 */
using System;

namespace everdrive.MyExeption
{
    public class RxError : Exception
    {
        public RxError(String mess)
            : base(mess)
        {
            
        }
    }

    public class TxError : Exception
    {
        public TxError(String mess)
            : base(mess)
        {

        }
    }

}
