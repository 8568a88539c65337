/*
 * Base for cash drawer functions: Open sets a flag that a derived class acts on in its own device
 * loop, and that class reports readings through the protected Status setter, which calls
 * OnStatusPropertyChanged only when the value actually changes.
 */
using System.Threading;
using GaldaRex.Hardware.Devices;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
	public abstract class CashDrawer : DeviceFunction
	{
		public enum CashDrawerStatusEnum
		{
			Undefined = 0,
			Open = 1,
			Closed = 2
		}

		public delegate void DrawerStatusPropertyChangedEvent();

		private CashDrawerStatusEnum _status;

		public CashDrawerStatusEnum Status
		{
			get
			{
				return _status;
			}
			protected set
			{
				if (_status != value)
				{
					_status = value;
					OnStatusPropertyChanged();
				}
			}
		}

		protected Device _parent;

		protected bool _openDrawer;

		protected bool _checkDrawerStatus;

		protected object _LockObject = new object();

		public event DrawerStatusPropertyChangedEvent StatusPropertyChanged;

		protected CashDrawer(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
			: base(PosFunctionConfig.DeviceFunctionTypeEnum.Drawer, parent, posFunction, index, simulation)
		{
			_parent = parent;
		}

		public virtual void Open()
		{
			_openDrawer = true;
		}

		protected void OnStatusPropertyChanged()
		{
			// Handlers run synchronously on the thread that changed Status, after a 5 ms pause.
			Thread.Sleep(5);
			if (this.StatusPropertyChanged != null)
			{
				this.StatusPropertyChanged();
			}
		}
	}
}
