/*
 * Declares a COM-visible contract for building named sequences from steps and segments given by
 * reference name, with settings for step repetitions and RMS power.
 */
using System.Runtime.InteropServices;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation {

    [ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IArbSequence {

        void Create(string Name);

        void Remove(string Name);

        void End();

        void Clear();

        void AddStep(string ReferenceName);

        void NextStep(string ReferenceName);

        uint StepRepetitions { get; set;}

        double RmsPower { get; set;}
	
        void AddSegment(string ReferenceName);
    }
}
