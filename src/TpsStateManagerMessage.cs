/*
 * Event data pairing a TpsStateMessageTypes value with an object array of arguments. Both are kept
 * by reference exactly as given, and either can be replaced later through its setter.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
    using System;
    using DRAVEVIO.Robotics.Dcl;

    public class TpsStateManagerMessage : EventArgs
    {
        private TpsStateMessageTypes _messageType;
        private object[] _args;

        #region Public Properties

        public TpsStateMessageTypes MessageType
        {
            get
            {
                return _messageType;
            }
            set
            {
                _messageType = value;
            }
        }

        public object[] MessageArgs
        {
            get
            {
                return _args;
            }
            set
            {
                _args = value;
            }
        }

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Both values are stored unchecked, so a null argument array stays null. Any exception is
        /// passed to ExceptionHelp.GenerateException.
        /// </summary>
        public TpsStateManagerMessage(TpsStateMessageTypes messageType, object[] messageArgs)
        {
            try
            {
                _messageType = messageType;
                _args = messageArgs;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "TpsStateManagerMessage", e);
            }
        }
        #endregion
    }
}
