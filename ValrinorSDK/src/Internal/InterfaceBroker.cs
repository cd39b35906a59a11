/*
 * A Call resolves its target in Dispatch during construction, and the target's answer flows back
 * through Answer. Answer parses the content, stores the result, releases Acquire and runs any
 * callback. Dispatch finds the type by name among the loaded assemblies and prefers a static
 * method over a property. It binds arguments by parameter name through ConvertTo and fills the
 * last parameter with the callback. Content and Plain turn the returned value into dictionaries,
 * arrays and primitives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using GalraLin.Common;
using GalraLin.SDK;

namespace Valrinor.SDK.Internal
{
    /// <summary>
    /// Answers "Valrinor://Service.method" requests from the platform layer by reflection: the
    /// public static member Method (or, for getX, the property x) of GalraLin.SDK.NZService, with
    /// the arguments bound by parameter name and the callback supplied here. The member's
    /// [ResponseId] names where its value goes in the answer's content.
    /// </summary>
    public static class InterfaceBroker
    {
        /// <summary>
        /// Matched ignoring case; a URI without this prefix is taken as the bare "Service.method"
        /// path.
        /// </summary>
        private const string scheme = "Valrinor://";

        public static Call<T> Request<T>(string uri, Func<Dictionary<string, object>> parameters, Func<int, string, Dictionary<string, object>, T> parser)
        {
            return new Call<T>(uri, parameters, parser, null);
        }

        public static Call<object> Request(string uri, Func<Dictionary<string, object>> parameters, Func<int, string, Dictionary<string, object>, object> parser = null)
        {
            return new Call<object>(uri, parameters, parser, null);
        }

        /// <summary>
        /// Dispatches at once and hands the parsed result to callback, when there is one.
        /// </summary>
        public static void RequestAsync<T>(string uri, Func<Dictionary<string, object>> parameters, Func<int, string, Dictionary<string, object>, T> parser, object unused, Action<NZResult<T>> callback)
        {
            // The Call is not kept, so the callback is the only way its result comes back.
            new Call<T>(uri, parameters, parser, callback);
        }

        /// <summary>
        /// One dispatched request; Acquire waits for its answer.
        /// </summary>
        public sealed class Call<T>
        {
            /// <summary>
            /// A manual-reset event stays set once signalled, so every later Acquire returns at
            /// once.
            /// </summary>
            private readonly ManualResetEventSlim answered = new ManualResetEventSlim(false);
            private readonly Func<int, string, Dictionary<string, object>, T> parser;
            private readonly Action<NZResult<T>> callback;
            private NZResult<T> result;

            internal Call(string uri, Func<Dictionary<string, object>> parameters, Func<int, string, Dictionary<string, object>, T> parser, Action<NZResult<T>> callback)
            {
                this.parser = parser;
                this.callback = callback;
                // Dispatch runs inside the constructor, and a target may answer before it returns.
                // That is why parser and callback are assigned first.
                Dispatch(uri, parameters == null ? new Dictionary<string, object>() : parameters(), Answer);
            }

            private void Answer(int code, string description, Dictionary<string, object> content)
            {
                T value = default;
                if (parser != null)
                {
                    // A parser that throws leaves the value at default, while the code and
                    // description are kept.
                    try { value = parser(code, description, content); }
                    catch (Exception e) { NZDebug.Exception(e); }
                }
                result = new NZResult<T>(code, description, value);
                // Set comes before the callback, so a thread waiting in Acquire is released even
                // if the callback throws.
                answered.Set();
                if (callback != null) callback(result);
            }

            /// <summary>
            /// Waits for the answer. The platform answers on the main thread, so the default first
            /// makes sure that this is not it; false is for answers that come at once.
            /// </summary>
            public NZResult<T> Acquire(bool ensureWorkerThread = true)
            {
                if (ensureWorkerThread) Async.EnsureWorkerThread();
                // There is no timeout: this returns only once the target has called back.
                answered.Wait();
                return result;
            }
        }

        private static void Dispatch(string uri, Dictionary<string, object> args, Action<int, string, Dictionary<string, object>> answer)
        {
            string path = uri.StartsWith(scheme, StringComparison.OrdinalIgnoreCase) ? uri.Substring(scheme.Length) : uri;
            int dot = path.IndexOf('.');
            string service = path.Substring(0, Math.Max(dot, 0)), name = path.Substring(dot + 1);
            // GetType with throwOnError false gives null for the assemblies that lack the type,
            // and the first assembly that has it wins.
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("GalraLin.SDK.NZ" + service, false)).FirstOrDefault(t => t != null);
            // For the name "getTermsVersion" the method looked up is "GetTermsVersion".
            MethodInfo method = type == null || name.Length == 0 ? null : type.GetMethod(char.ToUpperInvariant(name[0]) + name.Substring(1), BindingFlags.Public | BindingFlags.Static);
            // Without such a method, "getTermsVersion" drops "get" and lowercases the next letter
            // to look up "termsVersion". A name such as "hasNewTerms" falls through to the
            // property of that exact name.
            PropertyInfo property = type == null || method != null ? null
                : (name.StartsWith("get") && name.Length > 3 ? type.GetProperty(char.ToLowerInvariant(name[3]) + name.Substring(4), BindingFlags.Public | BindingFlags.Static) : null)
                  ?? type.GetProperty(name, BindingFlags.Public | BindingFlags.Static);
            if (method == null && property == null)
            {
                answer(NZResult.NZResultCode.NotFound, "Not supported on this platform: " + uri, null);
                return;
            }

            try
            {
                if (property != null)
                    answer(NZResult.NZResultCode.Success, "", Content(property, property.GetValue(null)));
                else
                    Invoke(method, args, answer);
            }
            catch (Exception e)
            {
                // Reflection wraps the target's own exception in TargetInvocationException, so it
                // is unwrapped to report the real message.
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                NZDebug.Exception(inner);
                answer(NZResult.NZResultCode.ClientException, inner.Message, null);
            }
        }

        private static void Invoke(MethodInfo method, Dictionary<string, object> args, Action<int, string, Dictionary<string, object>> answer)
        {
            ParameterInfo[] parameters = method.GetParameters();
            var values = new object[parameters.Length];
            // The loop stops before the last parameter, which holds the callback. A missing
            // argument takes the declared default, or else ConvertTo(null).
            for (int i = 0; i < parameters.Length - 1; i++)
            {
                object value;
                values[i] = args.TryGetValue(parameters[i].Name, out value) ? ConvertTo(value, parameters[i].ParameterType)
                    : parameters[i].HasDefaultValue ? parameters[i].DefaultValue : ConvertTo(null, parameters[i].ParameterType);
            }

            Type callbackType = parameters[parameters.Length - 1].ParameterType;
            // Action<NZResult> carries no value, so the content is null. Otherwise the callback is
            // taken as Action<NZResult, T>: for Action<NZResult, string>, argument [1] gives
            // Callback<string>.
            if (callbackType == typeof(Action<NZResult>))
                values[values.Length - 1] = (Action<NZResult>)(r => answer(r.code, r.description, null));
            else
                values[values.Length - 1] = typeof(InterfaceBroker).GetMethod(nameof(Callback), BindingFlags.NonPublic | BindingFlags.Static)
                    .MakeGenericMethod(callbackType.GetGenericArguments()[1]).Invoke(null, new object[] { method, answer });
            // The return value is ignored; the answer comes only when the target calls back.
            method.Invoke(null, values);
        }

        private static Action<NZResult, T> Callback<T>(MemberInfo member, Action<int, string, Dictionary<string, object>> answer)
        {
            // member is the invoked method, so that method's [ResponseId] picks the content key.
            return (r, value) => answer(r.code, r.description, Content(member, value));
        }

        /// <summary>
        /// [ResponseId("")] spreads the value's properties into the content; any other id puts the
        /// value under that key.
        /// </summary>
        private static Dictionary<string, object> Content(MemberInfo member, object value)
        {
            var responseId = member.GetCustomAttribute<ResponseIdAttribute>();
            // With no attribute the value is dropped and the content is empty.
            if (responseId == null) return new Dictionary<string, object>();
            // For example, a response with totalPlayerCount, seasonSeq and rankingInfos becomes
            // those three top-level keys. A value that does not flatten to a dictionary, such as a
            // number, gives empty content.
            if (responseId.id == "") return Plain(value) as Dictionary<string, object> ?? new Dictionary<string, object>();
            return new Dictionary<string, object> { { responseId.id, Plain(value) } };
        }

        /// <summary>
        /// NZObject gives its dictionary, a list an object[], another class a dictionary of its
        /// public properties; numbers, strings and bools stay as they are.
        /// </summary>
        private static object Plain(object value)
        {
            if (value == null || value is string) return value;
            // The dictionary is returned as stored, without recursing into its values. Only the
            // closed type NZObject<string, object> matches here.
            if (value is NZObject<string, object>) return ((NZObject<string, object>)value).GetDictionary();
            if (value is IDictionary)
            {
                var dictionary = (IDictionary)value;
                // Keys become strings through ToString, so two keys with the same text make
                // ToDictionary throw ArgumentException.
                return dictionary.Keys.Cast<object>().ToDictionary(k => k.ToString(), k => Plain(dictionary[k]));
            }
            // Strings were returned earlier, so they are never split into characters here.
            if (value is IEnumerable) return ((IEnumerable)value).Cast<object>().Select(Plain).ToArray();
            Type type = value.GetType();
            // Enums stay enum values. A struct such as DateTime is neither primitive nor enum, so
            // it becomes a dictionary of its properties.
            if (type.IsPrimitive || type.IsEnum || value is decimal) return value;
            // Indexers are skipped, because GetValue would need index arguments for them.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, p => Plain(p.GetValue(value)));
        }

        private static object ConvertTo(object value, Type type)
        {
            // Null becomes the zero value for value types (0, false) and null for reference types.
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            // A string is parsed as an enum name ignoring case, and a number goes through
            // ToObject.
            if (type.IsEnum) return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, value);
            // For example, a JSON long 5 becomes int 5. A double 2.5 becomes int 2, because
            // Convert rounds to even.
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            // Anything else is passed on unchanged, and method.Invoke decides whether it fits the
            // parameter.
            return value;
        }
    }
}
