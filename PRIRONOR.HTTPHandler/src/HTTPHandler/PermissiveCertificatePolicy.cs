/*
 * Keeps process-wide, counted lists of certificate subjects and hosts whose TLS validation errors
 * are to be accepted. The first Ignore call of any kind adds RemoteCertValidate to
 * ServicePointManager.ServerCertificateValidationCallback. The callback accepts any certificate
 * that has no policy errors. Otherwise it accepts on a subject match, on a host match for an
 * HttpWebRequest sender, or on an "ALL" entry in either list. Both lists and the registration flag
 * are used only under _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;

namespace PRIRONOR.HTTPHandler {
    /// <summary>
    /// Optional class for overriding the .Net ServicePointManager Policy
    /// in order to accept bad certificates.  Only use if you know and 
    /// understand the risks.
    /// </summary>
    public class PermissiveCertificatePolicy {

        /// <summary>
        /// Set once under the lock so the callback is added a single time; nothing in this class
        /// resets it or removes the callback.
        /// </summary>
        static bool _classRegistered = false;
        /// <summary>
        /// Values are compared by exact string equality with X509Certificate.Subject, and a value
        /// of "ALL" accepts any certificate that has errors.
        /// </summary>
        static List<ListEntry> _ignoredSubjects = new List<ListEntry>();
        /// <summary>
        /// Holds hosts as reduced by GetCleanHost and compared with request.Address.Host, and an
        /// "ALL" entry accepts every HttpWebRequest host.
        /// </summary>
        static List<ListEntry> _ignoredHost = new List<ListEntry>();
        /// <summary>
        /// Shared by the Ignore and Unignore methods and by the callback, which can run on request
        /// threads.
        /// </summary>
        static object _syncRoot = new object();

        /// <summary>
        /// Disables the policy from ignoring bad certs.
        /// </summary>
        public static bool Disabled { get; set; } = false;

        /// <summary>
        /// Begins ignoring certificiate for a subject.
        /// </summary>
        /// <param name="subjectName">Cert Subject Name</param>
        /// <remarks>
        /// Once a subject is being ignored. it continues to be ignored
        /// until the number if UnignoreCert calls equals the number of IgnoreCert calls
        /// </remarks>
        public static void IgnoreCert(string subjectName) {
            lock (_syncRoot) {
                if (!_classRegistered) {
                    _classRegistered = true;
                    ServicePointManager.ServerCertificateValidationCallback += RemoteCertValidate;
                }
                // FirstOrDefault returns default(ListEntry) when nothing matches, and that value
                // has a null Value, so the comparison below means "not found".
                var exList = _ignoredSubjects.FirstOrDefault(I => I.Value.Equals(subjectName));
                if (exList == default(ListEntry))
                    _ignoredSubjects.Add(new ListEntry(subjectName).Increment());
                else
                    _ignoredSubjects[_ignoredSubjects.IndexOf(exList)] = exList.Increment();
            }
        }

        public static void UnignoreCert(string subjectName) {
            lock (_syncRoot) {
                var exList = _ignoredSubjects.FirstOrDefault(I => I.Value.Equals(subjectName));
                if (exList != default(ListEntry)) {
                    // Decrement changes the local copy, which is stored back before Count is
                    // checked. When Count reaches 0 the entry is removed. Count never goes below
                    // 0, and an unknown subject is ignored.
                    _ignoredSubjects[_ignoredSubjects.IndexOf(exList)] = exList.Decrement();
                    if (exList.Count == 0)
                        _ignoredSubjects.Remove(exList);
                }
            }
        }

        public static void IgnoreHost(string host) {
            lock (_syncRoot) {
                if (!_classRegistered) {
                    _classRegistered = true;
                    ServicePointManager.ServerCertificateValidationCallback += RemoteCertValidate;
                }
                // Reduces a URL-like value to its host, so "example.org/path" becomes
                // "example.org". A bare "example.org" is kept as is.
                string test = GetCleanHost(host);
                var exList = _ignoredSubjects.FirstOrDefault(I => I.Value.Equals(test));
                if (exList == default(ListEntry)) {
                    _ignoredHost.Add(new ListEntry(test).Increment());
                    System.Diagnostics.Trace.WriteLine($"PermissiveCertificatePolicy.IgnoreHost({test})");
                } else
                    exList.Increment();
            }
        }

        public static void IgnoreIPHost(string host) {
            lock (_syncRoot) {
                if (!_classRegistered) {
                    _classRegistered = true;
                    ServicePointManager.ServerCertificateValidationCallback += RemoteCertValidate;
                }
                string test = GetCleanHost(host);
                // Values that are not dotted IPv4 after cleaning are not added, although the
                // callback has already been registered by then.
                if (!IsIPAddress(test)) return;
                var exList = _ignoredSubjects.FirstOrDefault(I => I.Value.Equals(test));
                if (exList == default(ListEntry))
                    _ignoredHost.Add(new ListEntry(test).Increment());
                else
                    exList.Increment();
            }
        }

        public static void UnignoreHost(string host) {
            lock (_syncRoot) {
                // Cleans the argument the same way as the Ignore methods, so it matches the stored
                // form.
                var exList = _ignoredHost.FirstOrDefault(I => I.Value.Equals(GetCleanHost(host)));
                if (exList != default(ListEntry)) {
                    exList.Decrement();
                    if (exList.Count == 0)
                        _ignoredHost.Remove(exList);
                }
            }
        }

        public static bool IsIPAddress(string host) {
            if (string.IsNullOrWhiteSpace(host))
                return false;
            var hosts = host.Split('.');
            if (hosts.Count() != 4)
                return false;
            int thisiph;
            foreach (var iph in hosts) {
                if (!(int.TryParse(iph, out thisiph) && thisiph <= 255) || thisiph < 0)
                    return false;
            }
            return true;
        }


        static string GetCleanHost(string host) {
            var retval = host;
            if (!string.IsNullOrWhiteSpace(host)) {
                if (!host.Contains("://") && host.Contains("/"))
                    host = $"http://{host}";
                if (host.Contains("://"))
                    try {
                        retval = (new Uri(host)).Host;
                    } catch (Exception ex) {
                        // A Uri parse failure is rethrown with its original stack trace kept.
                        ExceptionDispatchInfo capture = ExceptionDispatchInfo.Capture(ex);
                        capture.Throw();
                    }
            }
            return retval;
        }
        /// <summary>
        /// Cert Validation Procedure
        /// </summary>
        /// <param name="sender">Object tied to the WebRequest for this validation</param>
        /// <param name="cert">Certificate that is being validated</param>
        /// <param name="chain">Certificate Chain being Validated</param>
        /// <param name="sslPolicyErrors">Errors current collected by SSL Policy Manager</param>
        /// <returns>True if the cert is valid or is being ignored, false otherwise</returns>
        static bool RemoteCertValidate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
            // A certificate with no errors is accepted even when Disabled is set or the lists are
            // empty.
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;
            // Disabled only turns off the ignore lists; the callback stays registered.
            if (!Disabled) {
                lock (_syncRoot) {
                    if (_ignoredSubjects.Exists(I => I.Value.Equals(cert.Subject)))
                        return true;
                    if (_ignoredSubjects.Exists(I => I.Value.Equals("ALL")))
                        return true;
                    // Host entries are checked only when the sender is an HttpWebRequest; any
                    // other sender is decided by the subject checks alone.
                    if (sender is HttpWebRequest request) {
                        string address = request.Address.Host;
                        if (_ignoredHost.Exists(I => I.Value.Equals(address))) {
                            System.Diagnostics.Trace.WriteLine($"PermissiveCertificatePolicy.RemoteCertValidate Ignoring {address}");
                            return true;
                        }
                        if (_ignoredHost.Exists(I => I.Value.Equals("ALL")))
                            return true;
                    }
                }
            }
            // Returning false makes the framework reject the certificate.
            return false;
        }

        #region ListEntry Embeded Class
        /// <summary>
        /// A value paired with a usage count. Increment and Decrement change only the copy they are
        /// called on and return it, so callers must store the result back.
        /// </summary>
        struct ListEntry {
            public string Value;
            public int Count;
            public ListEntry(string newValue) {
                Value = newValue;
                Count = 0;
            }
            public ListEntry Increment() {
                Count++;
                return this;
            }
            public ListEntry Decrement() {
                if (Count > 0)
                    Count--;
                return this;
            }
            /// <summary>
            /// Two entries with the same string reference are equal whatever their counts.
            /// Otherwise both Value and Count must match, and two default entries compare equal.
            /// </summary>
            public static bool operator ==(ListEntry a, ListEntry b) {
                if (ReferenceEquals(a.Value, b.Value)) {
                    return true;
                } else if (a.Value == null || b.Value == null) {
                    return false;
                }
                return a.Value.Equals(b.Value) && a.Count == b.Count;
            }
            public static bool operator !=(ListEntry a, ListEntry b) {
                return !(a == b);
            }
            public override bool Equals(object obj) {
                if (!(obj is ListEntry))
                    return false;
                return this == (ListEntry)obj;
            }
            public override int GetHashCode() {
                var hash = 17;
                hash = hash * 23 + Count.GetHashCode();
                hash = hash * 23 + Value.GetHashCode();
                return hash;
            }
        }
        #endregion
    }
}
