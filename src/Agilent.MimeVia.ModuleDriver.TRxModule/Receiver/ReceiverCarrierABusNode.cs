namespace Agilent.MimeVia.ModuleDriver.TRxModule.Receiver
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum ReceiverCarrierABusNode
    {
        Analog_n5V = 0,
        Analog_5_6V = 1,
        Digital_1_2V = 2,
        RfABus = 3,
        Analog_10V = 4,
        Analog_12V = 5,
        Digital_1V = 6,
        Analog_5_2V = 7,
        BackPlane_3_3V = 8,
        Analog_3_3V = 9,
        Analog_1_2V = 10,
        Digital_1_8V = 11,
        Analog_1V = 12,
        ACOM_S14 = 13,
        Digital_2_5V = 14,
        Analog_n10V = 15,
        NC_3_3VA_CLK = 16,
        Trigger1Threshold = 17,
        Vrms100MHzA = 18,
        None = 19,
        IFin = 20,
        Trigger0Threshold = 21,
        Reference_5V = 22,
        Termination_0_9V = 23,
        ACOM_S9 = 24,
        Trigger0Input = 25,
        Trigger1Input = 26,
        FrontPanelSync = 27,
        ACOM_S13 = 28,
        PhaseDetect = 29,
        Backplane_12A = 30,
        Backplane_3_3A = 31,
    }
}
