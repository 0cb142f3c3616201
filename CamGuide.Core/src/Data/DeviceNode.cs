/*
 * Models one node of a device tree: a category, or a camera device with its camera info, a display
 * name, an icon resource path and child nodes. The constructor stores the type, the name and the
 * optional camera info before it picks the icon, because the icon choice reads the type and the
 * camera info. Only GigE and U3V device nodes get a preset of per-device settings in Data, and
 * every other node leaves Data empty.
 */
namespace CamGuide.Core.Data
{
    using CamGuide.Core.Data.Types;
    using velvaLix;
    using Prism.Mvvm;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

public class DeviceNode : BindableBase
    {
        /// <summary>
        /// These are plain auto-properties, so setting one raises no change notification even
        /// though the class derives from BindableBase.
        /// </summary>
        public string Name { get; set; }

        public string IconPath { get; set; }

        public DeviceNodeType Type { get; set; }

        /// <summary>
        /// Set only in the constructor and may be null, which the icon choice treats like a valid
        /// configuration.
        /// </summary>
        public ICameraInfo CameraInfo { get; }

        public ObservableCollection<DeviceNode> Children { get; set; } = new ObservableCollection<DeviceNode>();

        /// <summary>
        /// Keys and values are untyped, so readers must unbox to the stored type: SetData stores
        /// numbers as double, BufferCount as an int and BayerInterpolation as an enum value.
        /// </summary>
        public Dictionary<object, object> Data { get; } = new Dictionary<object, object>();

        public DeviceNode(DeviceNodeType type, string name, ICameraInfo cameraInfo = null)
        {
            this.Type = type;
            this.Name = name;
            this.CameraInfo = cameraInfo;
            // Must follow the Type and CameraInfo assignments, because GetIconPath reads both.
            this.IconPath = this.GetIconPath();
            if (type == DeviceNodeType.GigEDev || type == DeviceNodeType.U3VDev)
            {
                this.SetData();
            }
        }

        /// <summary>
        /// Returns a pack URI of an embedded image, or null for a plain category, for the CXP types
        /// and on any exception. For a device type, a null CameraInfo gets the normal icon and an
        /// invalid configuration gets the _X icon. For example, a U3V device whose
        /// IsConfigurationValid is false gets U3V_X.png.
        /// </summary>
        private string GetIconPath()
        {
            try
            {
                switch (this.Type)
                {
                    case DeviceNodeType.Category: // CategoryType
                        return null;

                    case DeviceNodeType.GigECategory: // GigECategoryType
                        return "pack://application:,,,/CamGuide.Core;component/Resource/Images/InterfaceGigE.png";

                    case DeviceNodeType.GigEDev: // GigEDevType
                        if (this.CameraInfo != null)
                        {
                            if (this.CameraInfo.IsConfigurationValid)
                            {
                                return "pack://application:,,,/CamGuide.Core;component/Resource/Images/GigE.png";
                            }
                            else
                            {
                                return "pack://application:,,,/CamGuide.Core;component/Resource/Images/GigE_X.png";
                            }
                        }
                        else
                        {
                            return "pack://application:,,,/CamGuide.Core;component/Resource/Images/GigE.png";
                        }

                    case DeviceNodeType.U3VCategory: // U3VCategoryType
                        return "pack://application:,,,/CamGuide.Core;component/Resource/Images/InterfaceU3V.png";

                    case DeviceNodeType.U3VDev: // U3VDevType
                        if (this.CameraInfo != null)
                        {
                            if (this.CameraInfo.IsConfigurationValid)
                            {
                                return "pack://application:,,,/CamGuide.Core;component/Resource/Images/U3V.png";
                            }
                            else
                            {
                                return "pack://application:,,,/CamGuide.Core;component/Resource/Images/U3V_X.png";
                            }
                        }
                        else
                        {
                            return "pack://application:,,,/CamGuide.Core;component/Resource/Images/U3V.png";
                        }

                    // CXPCategory and CXPDev fall through to here, so their nodes have no icon.
                    default:
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Assigns through the indexer, so a second call resets each key to its default instead of
        /// throwing on a duplicate key.
        /// </summary>
        private void SetData()
        {
            try
            {
                this.Data["GrabIsEnable"] = true;
                this.Data["ImageIsEnable"] = false;
                this.Data["RecordIsEnable"] = true;
                this.Data["IsNoDisplay"] = false;
                this.Data["GridOverlayRow"] = 1d;
                this.Data["GridOverlayColumn"] = 1d;
                this.Data["GridOverlayIsChecked"] = false;
                this.Data["BrightnessOverlayOffset"] = 5d;
                this.Data["BrightnessOverlaySize"] = 10d;
                this.Data["BrightnessOverlayIsChecked"] = false;
                this.Data["IsDegreeMode"] = false;
                this.Data["RecordFPS"] = 30d;
                this.Data["RecordPath"] = @"C:\Users\Public\Videos";
                this.Data["BufferCount"] = 4;
                this.Data["BayerInterpolation"] = BayerInterpolation.Filter3X3;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
