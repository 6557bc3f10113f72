/*
 * Holds one mechanical unit's status as plain data: the name and type are set once by the
 * constructor and are read-only, while the activated, jogging and active-unit flags can be changed
 * later through their setters. Callers supply every value.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    internal class MechanicalUnitStatus
    {
        /// <summary>
        /// Copies the five arguments into fields as given, with no checks, so a null name stays
        /// null; any exception goes to ExceptionHelp.GenerateException along with this object and
        /// the class name.
        /// </summary>
        public MechanicalUnitStatus(string mechUnitName, DRAVEVIO.Robotics.Controllers.MotionDomain.MechanicalUnitType mechUnitType, bool mechUnitActivated, bool mechUnitJogged, bool isActiveMech)
        {
            try
            {
                this._mechUnitName = mechUnitName;
                this._mechUnitType = mechUnitType;
                this._mechUnitActivated = mechUnitActivated;
                this._mechUnitJogged = mechUnitJogged;
                this._isActiveMechUnit = isActiveMech;
            }
            catch (System.Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "MechanicalUnitStatus", e);
            }
        }

        public string MechUnitName
        {
            get { return this._mechUnitName; }
        }

        public DRAVEVIO.Robotics.Controllers.MotionDomain.MechanicalUnitType MechanicalUnitType
        {
            get { return this._mechUnitType; }
        }

        public bool MechUnitActivated
        {
            get { return this._mechUnitActivated; }
            set { this._mechUnitActivated = value; }
        }

        /// <summary>
        /// Reads and writes _mechUnitJogged, which starts as the constructor's mechUnitJogged
        /// argument.
        /// </summary>
        public bool MechUnitJogging
        {
            get { return this._mechUnitJogged; }
            set { this._mechUnitJogged = value; }
        }

        public bool IsActiveMechUnit
        {
            get { return this._isActiveMechUnit; }
            set { this._isActiveMechUnit = value; }
        }

        private string _mechUnitName;
        private DRAVEVIO.Robotics.Controllers.MotionDomain.MechanicalUnitType _mechUnitType;
        private bool _mechUnitActivated;
        private bool _mechUnitJogged;
        private bool _isActiveMechUnit;
    }
}
