namespace torneTec.Veos.Components.BusCommunication.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("torneTec.Veos.Components.BusCommunication.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid channel name requested.
        /// </summary>
        internal static string ChannelNotPresent {
            get {
                return ResourceManager.GetString("ChannelNotPresent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The given frame length is invalid..
        /// </summary>
        internal static string IllegalFrameLength {
            get {
                return ResourceManager.GetString("IllegalFrameLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid physical address..
        /// </summary>
        internal static string IllegalPhysicalAddress {
            get {
                return ResourceManager.GetString("IllegalPhysicalAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The API connector is not connected to the shared memory. Call Connect() first to access data on both sides..
        /// </summary>
        internal static string NotConnectedToSharedMemory {
            get {
                return ResourceManager.GetString("NotConnectedToSharedMemory", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to To many bus channel slaves detected..
        /// </summary>
        internal static string ToManyBusChannelSlavesDetected {
            get {
                return ResourceManager.GetString("ToManyBusChannelSlavesDetected", resourceCulture);
            }
        }
    }
}
