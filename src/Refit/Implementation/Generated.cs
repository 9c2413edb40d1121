/*
 * Implements the Elbenor service interface by turning each method call into a call on a Refit
 * request builder. Each method puts its parameters into a new object array in declaration order.
 * It passes its own name and parameter types to BuildRestResultFuncForMethod, invokes the delegate
 * that comes back with the stored HttpClient and that array, and casts the result to the method's
 * task type. The HttpClient and request builder are set once in the constructor and shared by
 * every method. Each method also has an explicit interface copy with the same body. A small
 * PreserveAttribute type is declared alongside and applied to the classes.
 */
#pragma warning disable
namespace Refit.Implementation
{
    /// <summary>
    /// Keeps the wrapper out of coverage figures, so coverage reflects only hand-written code.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::RefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude = true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    static class GeneratedElbenor
    {
        /// <summary>
        /// This class implements the interface both publicly and explicitly. Calls made through
        /// IElbenorApi reach the explicit members further down, so both copies must keep the same
        /// method name string, Type array and argument order.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::RefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class ElbenorServicesIElbenorApi : global::Elbenor.Services.IElbenorApi
        {
            /// <summary>
            /// Every request made through this instance goes out on this client. Because it is
            /// readonly, the client cannot be swapped after construction.
            /// </summary>
            readonly global::System.Net.Http.HttpClient client;
            /// <summary>
            /// Maps a method name and parameter type list to a delegate that performs the request.
            /// Every method in the class depends on this one instance.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;
    
            /// <summary>
            /// Returns the same HttpClient instance the constructor received. Settings changed on
            /// it, such as default headers, apply to later calls made through this wrapper.
            /// </summary>
            public global::System.Net.Http.HttpClient Client => client;
    
            /// <summary>
            /// Takes both dependencies as given, with no null checks. A null passed here first
            /// shows up when a method uses it, not at construction.
            /// </summary>
            public ElbenorServicesIElbenorApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                this.client = client;
                this.requestBuilder = requestBuilder;
            }
    
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.Token> GetBearerTokenAsync(global::System.Net.Http.FormUrlEncodedContent content)
            {
                // The form content is stored as a plain object reference. The request builder, not
                // this method, decides how it ends up in the request.
                var arguments = new object[] { content };
    
                // The name string and Type array together select the interface method, so
                // overloads with the same name resolve by parameter types. The lookup and delegate
                // invocation run synchronously before the task is returned, so an exception from
                // them comes out of this call itself rather than from awaiting the task. A result
                // that is not a Task<Token> makes the cast throw InvalidCastException.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.Token>) requestBuilder.BuildRestResultFuncForMethod("GetBearerTokenAsync", new global::System.Type[] { typeof(global::System.Net.Http.FormUrlEncodedContent) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.DateTime> GetServerTime()
            {
                // A method without parameters still gets a fresh, empty array. The delegate is
                // invoked with the same (client, arguments) shape for every method.
                var arguments = new object[] {  };
    
                // The empty Type array matches a GetServerTime that takes no parameters. Adding a
                // parameter to the interface method without updating this array would make the
                // lookup target a signature that no longer exists.
                return (global::System.Threading.Tasks.Task<global::System.DateTime>) requestBuilder.BuildRestResultFuncForMethod("GetServerTime", new global::System.Type[] {  })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Elbenor.Dto.MenuItemDto>> GetTopMenuItems()
            {
                var arguments = new object[] {  };
    
                // The cast names the full generic type List<MenuItemDto>. The delegate's task has
                // to be exactly that constructed type, since a Task<T> for a different T cannot be
                // cast across.
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Elbenor.Dto.MenuItemDto>>) requestBuilder.BuildRestResultFuncForMethod("GetTopMenuItems", new global::System.Type[] {  })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<string>> GetSliderImages(int imageCount,int? width,global::System.DateTime? lastUpdate)
            {
                // Boxing a nullable with no value yields null. For example, GetSliderImages(5,
                // null, null) gives the array { 5, null, null }, and GetSliderImages(5, 300, null)
                // gives { 5, 300, null } with 300 boxed as a plain int.
                var arguments = new object[] { imageCount, width, lastUpdate };
    
                // The array keeps typeof(int?) and typeof(DateTime?) rather than the underlying
                // types. Boxed values lose their nullability, so the Type array is the only place
                // these declared parameter types are carried to the lookup.
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<string>>) requestBuilder.BuildRestResultFuncForMethod("GetSliderImages", new global::System.Type[] { typeof(int), typeof(int?), typeof(global::System.DateTime?) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Elbenor.Dto.MenuItemDto>> GetSubMenuItems(int menuId)
            {
                // The int is boxed into a new object for each call, so the array never shares
                // state between calls.
                var arguments = new object[] { menuId };
    
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Elbenor.Dto.MenuItemDto>>) requestBuilder.BuildRestResultFuncForMethod("GetSubMenuItems", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.MenuItemDto> GetMenuItem(int menuId)
            {
                var arguments = new object[] { menuId };
    
                // Same single int argument shape as GetSubMenuItems. The different name string and
                // result cast are what separate the two calls.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.MenuItemDto>) requestBuilder.BuildRestResultFuncForMethod("GetMenuItem", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.BaseContentItemDto> GetBaseContent(int menuId)
            {
                var arguments = new object[] { menuId };
    
                // Returns the base content type. GetContent below takes the same argument and
                // differs only in its name and cast.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.BaseContentItemDto>) requestBuilder.BuildRestResultFuncForMethod("GetBaseContent", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.ContentItemDto> GetContent(int menuId)
            {
                var arguments = new object[] { menuId };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.ContentItemDto>) requestBuilder.BuildRestResultFuncForMethod("GetContent", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Enums.ContentType?> GetContentType(int menuId)
            {
                var arguments = new object[] { menuId };
    
                // The task result is a nullable enum, so the awaited value can be null as well as
                // a ContentType member.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Enums.ContentType?>) requestBuilder.BuildRestResultFuncForMethod("GetContentType", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.ContentItemDto> GetContentIfNewer(int menuId,global::System.DateTime lastChange)
            {
                // Order matters: menuId comes first and lastChange second, matching both the
                // parameter list and the Type array below. Swapping them in only one of the two
                // places would pair values with the wrong parameter types.
                var arguments = new object[] { menuId, lastChange };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.ContentItemDto>) requestBuilder.BuildRestResultFuncForMethod("GetContentIfNewer", new global::System.Type[] { typeof(int), typeof(global::System.DateTime) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<bool> HasContentUpdate(int menuId,global::System.DateTime lastChange)
            {
                var arguments = new object[] { menuId, lastChange };
    
                // Same (int, DateTime) signature as GetContentIfNewer, but the result is cast to
                // Task<bool>, so callers get a flag instead of a content item.
                return (global::System.Threading.Tasks.Task<bool>) requestBuilder.BuildRestResultFuncForMethod("HasContentUpdate", new global::System.Type[] { typeof(int), typeof(global::System.DateTime) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.LocationDto> GetLocation(int locationId)
            {
                // The argument is the location id. It is packed exactly like the menu ids used by
                // the content methods.
                var arguments = new object[] { locationId };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.LocationDto>) requestBuilder.BuildRestResultFuncForMethod("GetLocation", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.LocationDto> GetLocationIfNewer(int locationId,global::System.DateTime lastChange)
            {
                var arguments = new object[] { locationId, lastChange };
    
                // Mirrors GetContentIfNewer with a location id. The lookup still resolves by this
                // method's own name, even though the argument types match.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.LocationDto>) requestBuilder.BuildRestResultFuncForMethod("GetLocationIfNewer", new global::System.Type[] { typeof(int), typeof(global::System.DateTime) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.ContentDto> GetCompleteContent()
            {
                var arguments = new object[] {  };
    
                // Takes no arguments and returns a single ContentDto, unlike the per-menu methods,
                // which each take a menu id.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.ContentDto>) requestBuilder.BuildRestResultFuncForMethod("GetCompleteContent", new global::System.Type[] {  })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Elbenor.Dto.BaseEventDto>> GetEvents(int menuId)
            {
                var arguments = new object[] { menuId };
    
                // Returns a list of BaseEventDto items for a menu. GetEvent below returns the
                // fuller EventDto for one event id.
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Elbenor.Dto.BaseEventDto>>) requestBuilder.BuildRestResultFuncForMethod("GetEvents", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.EventDto> GetEvent(int eventId)
            {
                var arguments = new object[] { eventId };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.EventDto>) requestBuilder.BuildRestResultFuncForMethod("GetEvent", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<bool> HasEventUpdate(int eventId,global::System.DateTime lastChange)
            {
                var arguments = new object[] { eventId, lastChange };
    
                // Shares the (int, DateTime) shape with HasContentUpdate, so only the name string
                // separates the two in the lookup.
                return (global::System.Threading.Tasks.Task<bool>) requestBuilder.BuildRestResultFuncForMethod("HasEventUpdate", new global::System.Type[] { typeof(int), typeof(global::System.DateTime) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.EventDto> GetEventIfNewer(int eventId,global::System.DateTime lastChange)
            {
                var arguments = new object[] { eventId, lastChange };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.EventDto>) requestBuilder.BuildRestResultFuncForMethod("GetEventIfNewer", new global::System.Type[] { typeof(int), typeof(global::System.DateTime) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.ResultDto> RegisterDevice(global::Elbenor.Dto.RegistrationDto registration)
            {
                // The array holds the caller's RegistrationDto reference itself, not a copy of the
                // object.
                var arguments = new object[] { registration };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.ResultDto>) requestBuilder.BuildRestResultFuncForMethod("RegisterDevice", new global::System.Type[] { typeof(global::Elbenor.Dto.RegistrationDto) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.ResultDto> CheckRegistration(global::System.Guid registerGuid)
            {
                // The Guid is a value type, so boxing copies it into the array. Changes to the
                // caller's variable after the call do not reach the request.
                var arguments = new object[] { registerGuid };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.ResultDto>) requestBuilder.BuildRestResultFuncForMethod("CheckRegistration", new global::System.Type[] { typeof(global::System.Guid) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.ResultDto> UpdateUserInfo(global::Elbenor.Dto.UserInfoDto userInfo)
            {
                var arguments = new object[] { userInfo };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.ResultDto>) requestBuilder.BuildRestResultFuncForMethod("UpdateUserInfo", new global::System.Type[] { typeof(global::Elbenor.Dto.UserInfoDto) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task EmergencyCall(global::Elbenor.Dto.EmergencyDto emergency)
            {
                var arguments = new object[] { emergency };
    
                // These methods return plain Task. The cast only needs the delegate's result to be
                // some Task, and awaiting it gives no value beyond completion or failure.
                return (global::System.Threading.Tasks.Task) requestBuilder.BuildRestResultFuncForMethod("EmergencyCall", new global::System.Type[] { typeof(global::Elbenor.Dto.EmergencyDto) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task SendMessageResponse(global::Elbenor.Dto.MessageResponseDto messageResponse)
            {
                var arguments = new object[] { messageResponse };
    
                // Same plain-Task pattern as EmergencyCall, with a MessageResponseDto argument.
                return (global::System.Threading.Tasks.Task) requestBuilder.BuildRestResultFuncForMethod("SendMessageResponse", new global::System.Type[] { typeof(global::Elbenor.Dto.MessageResponseDto) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<bool> SendSecurityResponse(global::Elbenor.Dto.SecurityResponseDto securityResponse)
            {
                var arguments = new object[] { securityResponse };
    
                // Unlike the two message-style methods above, this one casts to Task<bool>, so the
                // awaited result carries a value.
                return (global::System.Threading.Tasks.Task<bool>) requestBuilder.BuildRestResultFuncForMethod("SendSecurityResponse", new global::System.Type[] { typeof(global::Elbenor.Dto.SecurityResponseDto) })(client,arguments);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::Elbenor.Dto.BaseInformationDto> GetBaseInformation()
            {
                var arguments = new object[] {  };
    
                // Last public method. The explicit interface copies of all these methods follow.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.BaseInformationDto>) requestBuilder.BuildRestResultFuncForMethod("GetBaseInformation", new global::System.Type[] {  })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.Token> global::Elbenor.Services.IElbenorApi.GetBearerTokenAsync(global::System.Net.Http.FormUrlEncodedContent content)
            {
                // Explicit copy of the public GetBearerTokenAsync. It builds a new arguments array
                // the same way.
                var arguments = new object[] { content };
    
                // Passes the same name and Type array as the public version, so both routes
                // resolve to the same interface method and request.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.Token>) requestBuilder.BuildRestResultFuncForMethod("GetBearerTokenAsync", new global::System.Type[] { typeof(global::System.Net.Http.FormUrlEncodedContent) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::System.DateTime> global::Elbenor.Services.IElbenorApi.GetServerTime()
            {
                var arguments = new object[] {  };
    
                // Same empty argument and Type arrays as the public GetServerTime.
                return (global::System.Threading.Tasks.Task<global::System.DateTime>) requestBuilder.BuildRestResultFuncForMethod("GetServerTime", new global::System.Type[] {  })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Elbenor.Dto.MenuItemDto>> global::Elbenor.Services.IElbenorApi.GetTopMenuItems()
            {
                var arguments = new object[] {  };
    
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Elbenor.Dto.MenuItemDto>>) requestBuilder.BuildRestResultFuncForMethod("GetTopMenuItems", new global::System.Type[] {  })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<string>> global::Elbenor.Services.IElbenorApi.GetSliderImages(int imageCount,int? width,global::System.DateTime? lastUpdate)
            {
                var arguments = new object[] { imageCount, width, lastUpdate };
    
                // Keeps the nullable types in the same order as the public GetSliderImages. A
                // mismatch here would change behavior only for callers going through the
                // interface.
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<string>>) requestBuilder.BuildRestResultFuncForMethod("GetSliderImages", new global::System.Type[] { typeof(int), typeof(int?), typeof(global::System.DateTime?) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Elbenor.Dto.MenuItemDto>> global::Elbenor.Services.IElbenorApi.GetSubMenuItems(int menuId)
            {
                var arguments = new object[] { menuId };
    
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Elbenor.Dto.MenuItemDto>>) requestBuilder.BuildRestResultFuncForMethod("GetSubMenuItems", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.MenuItemDto> global::Elbenor.Services.IElbenorApi.GetMenuItem(int menuId)
            {
                var arguments = new object[] { menuId };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.MenuItemDto>) requestBuilder.BuildRestResultFuncForMethod("GetMenuItem", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.BaseContentItemDto> global::Elbenor.Services.IElbenorApi.GetBaseContent(int menuId)
            {
                var arguments = new object[] { menuId };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.BaseContentItemDto>) requestBuilder.BuildRestResultFuncForMethod("GetBaseContent", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.ContentItemDto> global::Elbenor.Services.IElbenorApi.GetContent(int menuId)
            {
                var arguments = new object[] { menuId };
    
                // Same single-id request as the public GetContent.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.ContentItemDto>) requestBuilder.BuildRestResultFuncForMethod("GetContent", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Enums.ContentType?> global::Elbenor.Services.IElbenorApi.GetContentType(int menuId)
            {
                var arguments = new object[] { menuId };
    
                // Same nullable-enum cast as the public GetContentType, so interface callers can
                // also receive null.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Enums.ContentType?>) requestBuilder.BuildRestResultFuncForMethod("GetContentType", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.ContentItemDto> global::Elbenor.Services.IElbenorApi.GetContentIfNewer(int menuId,global::System.DateTime lastChange)
            {
                var arguments = new object[] { menuId, lastChange };
    
                // Keeps menuId before lastChange, as in the public copy.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.ContentItemDto>) requestBuilder.BuildRestResultFuncForMethod("GetContentIfNewer", new global::System.Type[] { typeof(int), typeof(global::System.DateTime) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<bool> global::Elbenor.Services.IElbenorApi.HasContentUpdate(int menuId,global::System.DateTime lastChange)
            {
                var arguments = new object[] { menuId, lastChange };
    
                return (global::System.Threading.Tasks.Task<bool>) requestBuilder.BuildRestResultFuncForMethod("HasContentUpdate", new global::System.Type[] { typeof(int), typeof(global::System.DateTime) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.LocationDto> global::Elbenor.Services.IElbenorApi.GetLocation(int locationId)
            {
                var arguments = new object[] { locationId };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.LocationDto>) requestBuilder.BuildRestResultFuncForMethod("GetLocation", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.LocationDto> global::Elbenor.Services.IElbenorApi.GetLocationIfNewer(int locationId,global::System.DateTime lastChange)
            {
                var arguments = new object[] { locationId, lastChange };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.LocationDto>) requestBuilder.BuildRestResultFuncForMethod("GetLocationIfNewer", new global::System.Type[] { typeof(int), typeof(global::System.DateTime) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.ContentDto> global::Elbenor.Services.IElbenorApi.GetCompleteContent()
            {
                var arguments = new object[] {  };
    
                // Parameterless, like the public GetCompleteContent.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.ContentDto>) requestBuilder.BuildRestResultFuncForMethod("GetCompleteContent", new global::System.Type[] {  })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Elbenor.Dto.BaseEventDto>> global::Elbenor.Services.IElbenorApi.GetEvents(int menuId)
            {
                var arguments = new object[] { menuId };
    
                return (global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Elbenor.Dto.BaseEventDto>>) requestBuilder.BuildRestResultFuncForMethod("GetEvents", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.EventDto> global::Elbenor.Services.IElbenorApi.GetEvent(int eventId)
            {
                var arguments = new object[] { eventId };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.EventDto>) requestBuilder.BuildRestResultFuncForMethod("GetEvent", new global::System.Type[] { typeof(int) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<bool> global::Elbenor.Services.IElbenorApi.HasEventUpdate(int eventId,global::System.DateTime lastChange)
            {
                var arguments = new object[] { eventId, lastChange };
    
                return (global::System.Threading.Tasks.Task<bool>) requestBuilder.BuildRestResultFuncForMethod("HasEventUpdate", new global::System.Type[] { typeof(int), typeof(global::System.DateTime) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.EventDto> global::Elbenor.Services.IElbenorApi.GetEventIfNewer(int eventId,global::System.DateTime lastChange)
            {
                var arguments = new object[] { eventId, lastChange };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.EventDto>) requestBuilder.BuildRestResultFuncForMethod("GetEventIfNewer", new global::System.Type[] { typeof(int), typeof(global::System.DateTime) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.ResultDto> global::Elbenor.Services.IElbenorApi.RegisterDevice(global::Elbenor.Dto.RegistrationDto registration)
            {
                var arguments = new object[] { registration };
    
                // Same RegistrationDto lookup as the public RegisterDevice.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.ResultDto>) requestBuilder.BuildRestResultFuncForMethod("RegisterDevice", new global::System.Type[] { typeof(global::Elbenor.Dto.RegistrationDto) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.ResultDto> global::Elbenor.Services.IElbenorApi.CheckRegistration(global::System.Guid registerGuid)
            {
                var arguments = new object[] { registerGuid };
    
                // The Guid is boxed here exactly as in the public CheckRegistration.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.ResultDto>) requestBuilder.BuildRestResultFuncForMethod("CheckRegistration", new global::System.Type[] { typeof(global::System.Guid) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.ResultDto> global::Elbenor.Services.IElbenorApi.UpdateUserInfo(global::Elbenor.Dto.UserInfoDto userInfo)
            {
                var arguments = new object[] { userInfo };
    
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.ResultDto>) requestBuilder.BuildRestResultFuncForMethod("UpdateUserInfo", new global::System.Type[] { typeof(global::Elbenor.Dto.UserInfoDto) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Elbenor.Services.IElbenorApi.EmergencyCall(global::Elbenor.Dto.EmergencyDto emergency)
            {
                var arguments = new object[] { emergency };
    
                // Plain Task cast, as in the public EmergencyCall.
                return (global::System.Threading.Tasks.Task) requestBuilder.BuildRestResultFuncForMethod("EmergencyCall", new global::System.Type[] { typeof(global::Elbenor.Dto.EmergencyDto) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task global::Elbenor.Services.IElbenorApi.SendMessageResponse(global::Elbenor.Dto.MessageResponseDto messageResponse)
            {
                var arguments = new object[] { messageResponse };
    
                return (global::System.Threading.Tasks.Task) requestBuilder.BuildRestResultFuncForMethod("SendMessageResponse", new global::System.Type[] { typeof(global::Elbenor.Dto.MessageResponseDto) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<bool> global::Elbenor.Services.IElbenorApi.SendSecurityResponse(global::Elbenor.Dto.SecurityResponseDto securityResponse)
            {
                var arguments = new object[] { securityResponse };
    
                // Task<bool> cast, as in the public SendSecurityResponse.
                return (global::System.Threading.Tasks.Task<bool>) requestBuilder.BuildRestResultFuncForMethod("SendSecurityResponse", new global::System.Type[] { typeof(global::Elbenor.Dto.SecurityResponseDto) })(client,arguments);
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::Elbenor.Dto.BaseInformationDto> global::Elbenor.Services.IElbenorApi.GetBaseInformation()
            {
                var arguments = new object[] {  };
    
                // Last explicit copy. It mirrors the public GetBaseInformation.
                return (global::System.Threading.Tasks.Task<global::Elbenor.Dto.BaseInformationDto>) requestBuilder.BuildRestResultFuncForMethod("GetBaseInformation", new global::System.Type[] {  })(client,arguments);
            }

        }
    }
}
namespace RefitInternalGenerated
{
    /// <summary>
    /// Excluded from coverage and hidden from completion lists like the classes it marks. The usage
    /// list allows it on classes, structs, enums, constructors, methods, properties, fields,
    /// events, interfaces and delegates.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    sealed class PreserveAttribute : global::System.Attribute
    {
        /// <summary>
        /// A public field, so it can be set with named-argument syntax in an attribute usage. It
        /// defaults to false, which is its value on the two classes above, since they apply the
        /// attribute without arguments.
        /// </summary>
        public bool AllMembers;
        /// <summary>
        /// Also defaults to false and is settable by named argument. No code in this document reads
        /// either field.
        /// </summary>
        public bool Conditional;
    }
}
