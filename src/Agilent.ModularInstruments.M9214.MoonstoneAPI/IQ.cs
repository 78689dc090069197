using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
	public class IQ
	{
		Complex m_value;

		/// <summary>
		/// Gets or sets the complex value.
		/// </summary>
		public Complex Complex
		{
			set 
			{ 
				// Dirty is raised only when the value actually changes, so re-assigning the same
				// pair leaves it as it was.
				if(value.re != m_value.re || value.im != m_value.im)
				{
					m_value = value;
					Dirty = true;
				}
			}
			get { return m_value; }
		}

		/// <summary>
		/// Raised by the setters and never cleared in this class; internal, so only this assembly
		/// can read or reset it.
		/// </summary>
		internal bool Dirty { get; set; }

		/// <summary>
		/// Gets or sets I gain
		/// </summary>
		public double I
		{
			get { return m_value.re; }
			set
			{
				if (value != m_value.re)
				{
					m_value.re = value;
					Dirty = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets Q gain
		/// </summary>
		public double Q
		{
			get { return m_value.im; }
			set
			{
				if (value != m_value.im)
				{
					m_value.im = value;
				}
				Dirty = true;
			}
		}
	}
}
