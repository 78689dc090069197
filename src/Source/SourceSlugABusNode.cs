/*
 * Maps each SourceSlugABus node name to a numeric node code. The values are whole codes rather
 * than bit flags, so combining them gives a different node: RF_DET | P5V_SCALED, which is 0x30 |
 * 0x31, yields 0x31, the code for P5V_SCALED.
 */
using System.Reflection;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source {
    [Obfuscation(Exclude = true)]
    public enum SourceSlugABusNode {
        /// <summary>
        /// A_GND stands apart at 0x17, and the other sixteen nodes fill 0x30 to 0x3f without gaps.
        /// </summary>
        A_GND                        = 0x17,
        RF_DET                       = 0x30, 
        P5V_SCALED                   = 0x31, 
        TEMP_RFIO                    = 0x32, 
        N10V_SCALED                  = 0x33, 
        P10V_SCALED                  = 0x34,  
        P1_2VD_FPGA                  = 0x35, 
        P3_3VD_FPGA                  = 0x36, 
        SourceTemp                   = 0x37, 
        P4V_REF                      = 0x38, 
        I_CM_B                       = 0x39, 
        I_P                          = 0x3a, 
        I_N                          = 0x3b, 
        Q_N                          = 0x3c, 
        Q_P                          = 0x3d, 
        Q_CM_B                       = 0x3e, 
        N4V_REF                      = 0x3f   
    }
}
