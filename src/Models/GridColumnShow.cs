/*
 * Holds one on/off flag for each column of the raw-data grid, plus IsOpen, and raises
 * PropertyChanged on each assignment. Each Show flag pairs by name with a reading in
 * FlowMeterModel. Every setter goes through SetProperty, which assigns the field and then notifies
 * with the literal name it is given.
 */
using System.ComponentModel;

namespace FlowCheckMac_Net4.Models
{
    /// <summary>
    /// 原始数据表格中显示的各字段标记
    /// </summary>
    public class GridColumnShow : INotifyPropertyChanged
    {
        /// <summary>
        /// Unlike the Show flags, this flag pairs with no FlowMeterModel reading.
        /// </summary>
        private bool _isOpen;
        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value, "IsOpen"); }
        }

        /// <summary>
        /// Toggles the column for FlowMeterModel.Time; the notification name must match the
        /// property name for a binding to react.
        /// </summary>
        private bool _showTime;
        public bool ShowTime
        {
            get { return _showTime; }
            set { SetProperty(ref _showTime, value, "ShowTime"); }
        }

        private bool _showSystemState;
        public bool ShowSystemState
        {
            get { return _showSystemState; }
            set { SetProperty(ref _showSystemState, value, "ShowSystemState"); }
        }

        private bool _showCurrentWindow;
        public bool ShowCurrentWindow
        {
            get { return _showCurrentWindow; }
            set { SetProperty(ref _showCurrentWindow, value, "ShowCurrentWindow"); }
        }

        private bool _showInstantaneousDelivery;
        public bool ShowInstantaneousDelivery
        {
            get { return _showInstantaneousDelivery; }
            set { SetProperty(ref _showInstantaneousDelivery, value, "ShowInstantaneousDelivery"); }
        }

        private bool _showInstantaneousVelocity;
        public bool ShowInstantaneousVelocity
        {
            get { return _showInstantaneousVelocity; }
            set { SetProperty(ref _showInstantaneousVelocity, value, "ShowInstantaneousVelocity"); }
        }

        private bool _showNetCumulant;
        public bool ShowNetCumulant
        {
            get { return _showNetCumulant; }
            set { SetProperty(ref _showNetCumulant, value, "ShowNetCumulant"); }
        }

        private bool _showPositiveCumulant;
        public bool ShowPositiveCumulant
        {
            get { return _showPositiveCumulant; }
            set { SetProperty(ref _showPositiveCumulant, value, "ShowPositiveCumulant"); }
        }

        private bool _showNegativeCumulant;
        public bool ShowNegativeCumulant
        {
            get { return _showNegativeCumulant; }
            set { SetProperty(ref _showNegativeCumulant, value, "ShowNegativeCumulant"); }
        }

        private bool _showSignalQuality;
        public bool ShowSignalQuality
        {
            get { return _showSignalQuality; }
            set { SetProperty(ref _showSignalQuality, value, "ShowSignalQuality"); }
        }

        private bool _showWorkClock;
        public bool ShowWorkClock
        {
            get { return _showWorkClock; }
            set { SetProperty(ref _showWorkClock, value, "ShowWorkClock"); }
        }

        /// <summary>
        /// Toggles the column for FlowMeterModel.TodayCumulant.
        /// </summary>
        private bool _showTodayCumulant;
        public bool ShowTodayCumulant
        {
            get { return _showTodayCumulant; }
            set { SetProperty(ref _showTodayCumulant, value, "ShowTodayCumulant"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers, the null-conditional invoke does nothing.
        /// </summary>
        public void OnProperyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the event even if the flag already had this value, so setting true twice notifies
        /// twice.
        /// </summary>
        public void SetProperty<T>(ref T storage, T value, string propertyName)
        {
            storage = value;
            OnProperyChanged(propertyName);
        }
    }
}
