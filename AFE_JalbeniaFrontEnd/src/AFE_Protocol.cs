/*
 * A protocol for board 0 built on the shared base protocol, adding a probe selector that maps an
 * asic and channel to one index and a config call that picks the FPGA or all three asics.
 */
using UFE_DramedorFrontEnd.Protocol;
using UFE_DramedorFrontEnd.USB;

namespace AFE_JalbeniaFrontEnd.src
{

    public class AFE_Protocol : UFE_Protocol
    {
        private const byte m_defaultBoard = 0;

        public AFE_Protocol(UFE_USB x_usb, System.Action<string> x_exceptionHandle = null, System.Action<ThreadCommandParam> x_endHandle = null) : base(x_usb, m_defaultBoard, null, null, x_exceptionHandle, x_endHandle)
        {}

        public void setProbe(byte x_asic, byte x_ch)
        {
            if (x_asic > 2) throw new ProtocolException("Set probe error : Asic number must be set within the range [0..2]");
            if (x_ch > 223) throw new ProtocolException("Set probe error : Probe channel must be set within the range [0..223]");

            // Linear index 0..671 is reversed, e.g. asic 1, channel 10 gives 234, then 671 - 234 =
            // 437; asic 0, channel 0 gives 671.
            int indexOfChannel = (224 * x_asic) + x_ch;
            indexOfChannel = 671 - indexOfChannel;
            userSet(AFE_FEBconfig.UserSetCommands.Probe, (ushort)indexOfChannel);
        }

        // Overloaded method that sets the bits for all components by default
        public void applyConfig(bool x_fpga)
        {
            // True selects only the FPGA flag; false ORs the three asic flags so they are
            // configured together.
            int l_configDevice = (x_fpga) ?
                AFE_FEBconfig.ConfigDevices.FPGA.Flag
                :
                AFE_FEBconfig.ConfigDevices.Asic0.Flag | AFE_FEBconfig.ConfigDevices.Asic1.Flag | AFE_FEBconfig.ConfigDevices.Asic2.Flag;
            base.applyConfig((byte)l_configDevice);
        }
    }
}
