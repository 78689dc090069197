/*
 * Serializable base for alignment options, holding a status message filter level and a validation
 * mode that is stored as a ValidationModes value but read and written as a double; Validate is
 * true for any mode except None.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
	[Serializable]
	public abstract class AlignmentOptionsBase
	{
		ValidationModes m_ValidationMode;

		#region Initialization
		internal AlignmentOptionsBase()
		{
            StatusMessageFilterLevel = 0;
            ValidationMode = (double)ValidationModes.None;
		}
		#endregion

		#region Public Members
		public double StatusMessageFilterLevel { get; set; }

        public double ValidationMode 
        {
            get { return (int)m_ValidationMode; }
            set
            {
                // The cast truncates, so 2.7 is treated as 2, and undefined values become None.
                m_ValidationMode = (ValidationModes)(int)value;
                if (Enum.IsDefined(typeof(ValidationModes), m_ValidationMode) == false)
                {
                    m_ValidationMode = ValidationModes.None;
                }
            }
        }

        public bool Validate
        {
            get { return !(ValidationMode == (double)ValidationModes.None); }
        }

		#endregion
	}
}
