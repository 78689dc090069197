/*
 * Holds an IF attenuator setting paired with a level; each constructor that omits one of them sets
 * it to zero.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
	internal class IfAtten
	{
		internal int setting;
		internal double level;

		internal IfAtten(int setting, double level)
		{
			this.setting = setting;
			this.level = level;
		}

		internal IfAtten(double level)
		{
			setting = 0;
			this.level = level;
		}

		internal IfAtten(int setting)
		{
			this.setting = setting;
			level = 0;
		}
	}
}
