using System;

namespace Xilium.CefGlue
{
    public abstract unsafe class CefResourceBundleHandler
    {
        // Called to retrieve a localized translation for the string specified by
        // |string_id|. To provide the translation set |string| to the translation
        // string and return true (1). To use the default translation return false
        // (0). Include cef_pack_strings.h for a listing of valid string ID values.
        protected virtual bool GetLocalizedString(int stringId, out string value)
        {
            // Out parameters must be assigned on every path. Null together with false leaves the
            // default translation in use.
            value = null;
            return false;
        }

        // Called to retrieve data for the resource specified by |resource_id|. To
        // provide the resource data set |data| and |data_size| to the data pointer
        // and size respectively and return true (1). To use the default resource data
        // return false (0). The resource data will not be copied and must remain
        // resident in memory. Include cef_pack_resources.h for a listing of valid
        // resource ID values.
        protected virtual bool GetDataResource(int resourceId, out void* data, out UIntPtr dataSize)
        {
            // Because the data is only pointed to, memory returned here must stay valid and must
            // not move. Managed arrays need pinning for as long as they may be read.
            data = null;
            dataSize = UIntPtr.Zero;
            return false;
        }

        // Called to retrieve data for the resource specified by |resource_id| nearest the
        // scale factor |scale_factor|. To provide the resource data set |data| and
        // |data_size| to the data pointer and size respectively and return true (1). To
        // use the default resource data return false (0). The resource data will not be
        // copied and must remain resident in memory. Include cef_pack_resources.h for
        // a listing of valid resource ID values.
        protected virtual bool GetDataResourceForScale(int resourceId, CefScaleFactor scaleFactor, out void* data, out UIntPtr dataSize)
        {
            // Follows the same memory rule as GetDataResource. The default supplies no data for
            // any scale.
            data = null;
            dataSize = UIntPtr.Zero;
            return false;
        }
    }
}
