/*
 * Holds a named list of points carrying Sequence and Arb links, plus the initial RMS power and ALC
 * state; Catalog stores it under Name.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Agilent.ModularInstruments.Source;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
{
    [ComVisible(false)]
    public class Scenario
    {
        private readonly IList<ScenarioPoint> mPoints = new List<ScenarioPoint>();

        public Scenario(String name)
        {
            this.Name = name;
            this.InitialRmsPower = 0;
            this.InitialAlcState = false;
            
        }

        public string Name { get; private set; }

        /// <summary>
        /// Sets each point's Sequence and Arb to null before emptying the list, so points still
        /// held elsewhere no longer reach them.
        /// </summary>
        public void Clear()
        {
            foreach (var item in mPoints)
            {
                item.Sequence = null;
                item.Arb = null;
            }
            mPoints.Clear();
        }

        public IList<ScenarioPoint> Points { get { return mPoints; } }

        public double InitialRmsPower { get; set; }

        public bool InitialAlcState { get; set; }

        public string FixtureLossTimeStamp { get; set; }
    }
}
