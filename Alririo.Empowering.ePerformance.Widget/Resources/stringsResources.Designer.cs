namespace Alririo.Empowering.ePerformance.Widget.Resources {
   /// <summary>
   ///   A strongly-typed resource class, for looking up localized strings, etc.
   /// </summary>
   internal sealed class stringsResources {
      
      private static global::System.Resources.ResourceManager resourceMan;
      
      private static global::System.Globalization.CultureInfo resourceCulture;
      
      private stringsResources() {
      }
      
      /// <summary>
      ///   Returns the cached ResourceManager instance used by this class.
      /// </summary>
      [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
      public static global::System.Resources.ResourceManager ResourceManager {
         get {
            if (object.ReferenceEquals(resourceMan, null)) {
               global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Alririo.Empowering.ePerformance.Widget.Resources.strings", typeof(stringsResources).Assembly);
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
      ///   Looks up the localized ExpressBtn string.
      /// </summary>
      public static string ExpressBtn {
         get {
            return ResourceManager.GetString("ExpressBtn", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up the localized Introduction string.
      /// </summary>
      public static string Introduction {
         get {
            return ResourceManager.GetString("Introduction", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up the localized ReleasedDisk string.
      /// </summary>
      public static string ReleasedDisk {
         get {
            return ResourceManager.GetString("ReleasedDisk", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up the localized ReleasedMem string.
      /// </summary>
      public static string ReleasedMem {
         get {
            return ResourceManager.GetString("ReleasedMem", resourceCulture);
         }
      }
   }
}
