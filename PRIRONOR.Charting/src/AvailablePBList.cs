/*
 * Keeps the in-memory catalogue of paintbar headers keyed by ID, and raises ItemsChanged with the
 * affected ID when an entry is added, replaced, updated or removed. Add takes a header only once
 * per ID unless the incoming one carries a newer Version. Save writes a paintbar definition, then
 * either adds its new header or refreshes the metadata of the existing one. GetClassType compiles
 * a header's paintbar on first request and caches the resulting Type on the header. Save and
 * GetClassType both lock on the header object itself, and Save clears the cached Type so the next
 * GetClassType call recompiles.
 */
using PRIRONOR.Util;
using PRIRONOR.Threaded;
using PRIRONOR.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRONOR.Charting
{
    public sealed class AvailablePBList : IEnumerable<PaintbarFileHeader>
    {
        /// <summary>
        /// Add never appends a second header whose ID is already present, but the array constructor
        /// and Update put headers in without that check.
        /// </summary>
        private TList<PaintbarFileHeader> Items = new TList<PaintbarFileHeader>();

        public AvailablePBList() { }

        public AvailablePBList(PaintbarFileHeader[] arraylist)
        {
            Items.AddRange(arraylist);
        }

        IEnumerator<PaintbarFileHeader> IEnumerable<PaintbarFileHeader>.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        public int Count { get { return Items.Count; } }

        public PaintbarFileHeader Add(PaintbarFileHeader value)
        {
            // Rejects null headers, blank IDs and headers whose ValidateAccess is true, and
            // returns null so the caller can tell the header was not taken.
            if (value == null || string.IsNullOrWhiteSpace(value.ID) || value.ValidateAccess) return null;
            int index = Items.FindIndex(X => X.ID == value.ID);
            if (index < 0)
            {
                Items.Add(value);
                OnItemsChanged(new ValueChangedEventArgs<string>(ValueChangeType.Added, value.ID));
            }
            else
            {
                // The ID is already present, so the stored header is replaced only when it has no
                // Version or the new Version is strictly greater. E.g. stored 1.2 and incoming 1.3
                // replaces it and raises Modified, while incoming 1.2 or no Version keeps the
                // stored header and raises nothing, yet the incoming value is still returned.
                Version OldVersion = Items[index].Version;
                Version NewVersion = value.Version;
                if (OldVersion == null || NewVersion != null && NewVersion > OldVersion)
                {
                    Items[index] = value;
                    OnItemsChanged(new ValueChangedEventArgs<string>(ValueChangeType.Modified, value.ID));
                }
            }
            return value;
        }

        /// <summary>
        /// Replaces by position with no ID or version check. An out-of-range i throws from the list
        /// indexer before any event is raised.
        /// </summary>
        public void Update(int i, PaintbarFileHeader value)
        {
            if (value == null) return;
            Items[i] = value;
            OnItemsChanged(new ValueChangedEventArgs<string>(ValueChangeType.Modified, value.ID));
        }

        public int Remove(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return 0;
            // Removes every header with this ID but raises a single Removed event. The return
            // value is the number removed, which is 0 for a blank id or no match.
            int count = Items.RemoveAll(X => X.ID == id);
            if (count > 0) OnItemsChanged(new ValueChangedEventArgs<string>(ValueChangeType.Removed, id));
            return count;
        }

        public event ValueChangedEventHandler<string> ItemsChanged;
        public void OnItemsChanged(ValueChangedEventArgs<string> e)
        {
            ItemsChanged?.Invoke(this, e);
        }

        public PaintbarFileHeader this[int i]
        {
            get
            {
                return Items[i];
            }
        }

        public PaintbarFileHeader this[string id]
        {
            get
            {
                // A blank id gives null, and otherwise the result is the first header whose ID
                // matches exactly, or null.
                if (string.IsNullOrWhiteSpace(id)) return null;
                else return Items.FirstOrDefault(X => X.ID == id);
            }
        }

        public List<string> GetIDList()
        {
            var IDNames = from header in Items.Cast<PaintbarFileHeader>()
                          select header.ID;
            return IDNames.ToList();
        }
        /// <summary>
        /// Headers whose CompiledType is still null never match, so a paintbar can only be found by
        /// class name after GetClassType has compiled it.
        /// </summary>
        public PaintbarFileHeader GetByClassName(string className) // Case Insensitive
        {
            if (string.IsNullOrWhiteSpace(className)) return null;
            else
                return Items.FirstOrDefault(X => (X.CompiledType != null) && className.Equals(X.CompiledType.Name, StringComparison.InvariantCultureIgnoreCase));
        }
        /// <summary>
        /// Returns true when the definition was written and the list updated. With no header for
        /// PB.ID, PB.Save's result is passed to Add if it is a PaintbarFileHeader, and true is
        /// returned even if Add declines it. With an existing encrypted header, nothing is saved
        /// and false is returned.
        /// </summary>
        public bool Save(IPaintbarDef PB,bool userEncrypt)
            {
            PaintbarFileHeader h = this[PB.ID];
            if (h == null)
                {
                if((h= PB.Save(userEncrypt) as PaintbarFileHeader) != null)
                    {
                    Add(h);
                    return true;
                    }
                }
            else
            if (!h.IsEncrypted)
                {
                lock (h)
                    {
                    if (PB.Save(userEncrypt) != null)
                        {
                        // Dropping the cached Type makes GetClassType recompile on its next call.
                        // The lines after it copy the definition's flags onto the header that is
                        // already in the list.
                        h.CompiledType = null;
                        h.Name = PB.Name;
                        h.ShortName = PB.ShortName;
                        h.Description = PB.Description;
                        h.HasAlerts = PB.HasAlerts;
                        h.HasCloud = PB.HasCloud;
                        h.NeedsCandles = PB.NeedsCandles;
                        h.HasCompileErrors = PB.HasCompileErrors;
                        h.HasInvalidRules = PB.HasInvalidRules;
                        h.AuthorizableIndicators = PB.AuthorizableIndicators;
                        h.HasParameters = PB.HasParameters;
                        h.HasNamedColors = PB.HasNamedColors;
                        h.HasScanResult = PB.HasScanResult;

                        OnItemsChanged(new ValueChangedEventArgs<string>(ValueChangeType.Modified, PB.ID));
                        return true;
                        }
                    }
                }
            return false;
            }
        public Type GetClassType(string paintbarID, out string CompileError)
        {
            Indicator.InitPaintbarsWait(-1);

            Type t = null;
            CompileError = null;
            PaintbarFileHeader PB = this[paintbarID];
            if (PB != null)
                {
                lock (PB)
                    {
                    // Compiles only when no Type is cached. A failed compile leaves CompiledType
                    // null, so each later call tries again.
                    if (PB.CompiledType == null)
                        {
                        try
                            {
                            PB.CompiledType = Indicator.CompilePaintbar(paintbarID);
                            PB.CompileErrors = null;
                            }
                        catch (PaintbarRuntimeCompileException compilex)
                            {
                            // Compiler errors are logged, returned through CompileError and stored
                            // in the header's CompileErrors. Any other exception is reported with
                            // ShowToUser and leaves CompileErrors unchanged.
                            MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, string.Format("Error compiling paintbar {0}: Errors: {1}\r\n", paintbarID, compilex.CompileErrorsStr), compilex);
                            MTError.AddError(err);
                            CompileError = string.Format("Error compiling paintbar {0}: {1}", paintbarID, compilex.CompileErrorsStr);
                            PB.CompileErrors = compilex.CompileErrorsStr;
                            }
                        catch (Exception ex)
                            {
                            MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, null, string.Format("Error compiling paintbar {0}", paintbarID), ex);
                            MTError.AddError(err);
                            CompileError = string.Format("General error compiling paintbar {0}: {1}", paintbarID, ex.Message);
                            }
                        }
                    // Reached on success, cache hit and failure alike, so t is null whenever
                    // compiling failed. CompileError stays null on a cache hit and for an unknown
                    // ID, which also returns null.
                    t = PB.CompiledType;
                    }
                }
            return t;
        }
    }
}
