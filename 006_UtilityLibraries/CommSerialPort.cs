/*
 * Extends SerialPort so disposal first re-registers the base stream for finalization and disposes
 * the owning container, ignoring exceptions from either step, then runs the normal SerialPort
 * disposal.
 */
namespace DRAVEVIO.PCM.COUGAR.ModbusUtilities
{
    using System;
    using System.ComponentModel;
    using System.IO.Ports;

    public class CommSerialPort : SerialPort
    {
        public new void Dispose()
        {
            Dispose(true);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Reading BaseStream throws when the port is closed.
                GC.ReRegisterForFinalize(BaseStream);
            }
            catch
            {
            }

            try
            {
                if (disposing && Container != null)
                {
                    Container.Dispose();
                }
            }
            catch
            {
            }

            base.Dispose(disposing);
        }
    }
}
