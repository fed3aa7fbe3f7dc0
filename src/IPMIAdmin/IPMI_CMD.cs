/*
 * Describes a command entry with an order index, a millisecond delay, a description and the
 * command text. The derived type adds nested entries.
 */
using System.Collections.Generic;

namespace IPMIAdmin
{
    public class IPMI_CMD : PropertyChangedBase
    {

        public int Index { get; set; }
        public int Delay_MS { get; set; }
        public string Description { get; set; }
        public string Command { get; set; }
    }


    public class IPMI_CMD_IPMIUTIL : IPMI_CMD
    {
        public List<IPMI_CMD> Contents { get; set; }

    }
}
