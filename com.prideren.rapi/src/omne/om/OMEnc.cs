using System;
using System.Collections;

namespace com.prideren.omne.om
{	
	/// <summary>
	/// Maps logical page names to physical type names and caches the resolved Type per physical
	/// name, so repeat lookups skip the assembly search.
	/// </summary>
	internal class OMEnc:OMPrimal
	{
		public const int CALLBACK_TYPE = 1;
		public const int PAGE_TYPE = 2;
		
		protected internal System.String PRO_sName;
		protected internal System.Collections.ArrayList PRO_oPackageList;
		protected internal int PRO_iType;
		protected internal int PRO_iRefCount;
		protected internal System.Collections.IDictionary PRO_oPageCache;
		protected internal bool PRO_bCacheable;
		protected internal System.Collections.IDictionary PRO_oPageSuccessMeters;
		protected internal System.Collections.IDictionary PRO_oPageFailureMeters;
		protected internal System.Collections.IDictionary PRO_oPageMap;
		protected internal System.Collections.IList PRO_oPageList;
		
		/// <summary> Creates an OMEnc object to describe different kinds of NMEs. This
		/// object describes the ENCAPSULATE code, its type and it's cacheability.
		/// 
		/// </summary>
		/// <param name="sName">The Engine processable name of the callback/page
		/// encapsulated in this object.
		/// </param>
		/// <param name="iType">The type of this object, CALLBACK_TYPE or PAGE_TYPE
		/// 
		/// </param>
		/// <returns> None
		/// 
		/// </returns>
		/// <exception>  OMException Under 'OM_ILLEGALARG' if the module name input is
		/// null, indicating an internal Software Error in the source.
		/// </exception>
		public OMEnc(System.String sName, int iType)
		{
			if (sName == null)
			{
				throw OMErrors.OMcreate(OMErrors.OM_ILLEGALARG, this, "OMEnc");
			}
			PRO_sName = sName;
			PRO_oPackageList = new System.Collections.ArrayList();
			PRO_iType = iType;
			PRO_iRefCount = 0;
			// The cache and meter tables are synchronized Hashtables because the meter increments
			// lock the tables themselves rather than this object.
			PRO_oPageCache = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
			PRO_bCacheable = true;
			PRO_oPageSuccessMeters = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
			PRO_oPageFailureMeters = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
			PRO_oPageMap = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
			// PRO_oPageList keeps configuration order, which PRO_oPageMap does not, and must hold
			// the same keys as PRO_oPageMap.
			PRO_oPageList = new System.Collections.ArrayList();
		}
		
		/// <summary> Routine to set an internal flag in the OMEnc object that instantiation
		/// of callbacks/pages should be cached. 
		/// </summary>
		/// <returns> None.
		/// </returns>
		public virtual void  OMsetCacheable()
		{
			lock (this)
			{
				PRO_bCacheable = true;
			}
		}
		
		/// <summary> Flag to indicate that the instantiated callbacks/pages should not be
		/// cached.
		/// 
		/// </summary>
		/// <returns> None.
		/// </returns>
		public virtual void  OMclearCacheable()
		{
			lock (this)
			{
				PRO_bCacheable = false;
			}
		}
		
		/// <summary> Method to flush all the cached callbacks and pages.
		/// 
		/// </summary>
		/// <returns> None.
		/// </returns>
		public virtual void  OMflushCache()
		{
			lock (this)
			{
				// Only cached Types are dropped; refcounts, meters and page maps are kept.
				PRO_oPageCache.Clear();
			}
		}
		
		/// <summary> Method to get the cacheability setting for this encapsulate.<P>
		/// 
		/// </summary>
		/// <returns> True if cacheable, false if not.
		/// </returns>
		public virtual bool OMgetCacheable()
		{
			// Read without the lock; a caller may see a value that is changing at the same moment.
			return PRO_bCacheable;
		}
		
		/// <summary> Method to get the number of callbacks/pages currently cached in this
		/// encapsulate object.
		/// 
		/// </summary>
		/// <returns> The number of callbacks/pages currently cached in this
		/// encapsulate object. 
		/// </returns>
		public virtual int OMgetCacheSize()
		{
			return PRO_oPageCache.Count;
		}
		
		/// <summary> This method returns the Engine-processable name of the encapsulated
		/// code
		/// 
		/// </summary>
		/// <returns> The Engine-processable name of the encapsulated code
		/// </returns>
		public virtual System.String OMgetName()
		{
			return PRO_sName;
		}
		
		/// <summary> This method returns the type of the encapsulated code.
		/// 
		/// </summary>
		/// <returns> The type of the encapsulated code, CALLBACK_TYPE or PAGE_TYPE
		/// </returns>
		public virtual int OMgetType()
		{
			return PRO_iType;
		}
		
		/// <summary> Method to increment and decrement the reference counter that is
		/// maintained in the OMEnc object. This allows the Verse to determine when
		/// the OMEnc object is in use.
		/// 
		/// </summary>
		/// <returns> None.
		/// </returns>
		public virtual void  OMincRefCount()
		{
			lock (this)
			{
				PRO_iRefCount++;
			}
		}
		
		public virtual void  OMdecRefCount()
		{
			lock (this)
			{
				// No lower bound is checked, so an unmatched decrement leaves the count negative.
				PRO_iRefCount--;
			}
		}
		
		/// <summary> Method to get the current value of the reference count.
		/// 
		/// </summary>
		/// <returns> The VALUE OF THE COUNTER.
		/// </returns>
		public virtual int OMgetRefCount()
		{
			return PRO_iRefCount;
		}
		
		public virtual System.Collections.IDictionary OMgetSuccessMeters()
		{
			return PRO_oPageSuccessMeters;
		}
		
		public virtual System.Collections.IDictionary OMgetFailureMeters()
		{
			return PRO_oPageFailureMeters;
		}
		
		/// <summary> Method to increment the success metering for the requested (logical)
		/// page.<P>
		/// 
		/// </summary>
		/// <param name="sPage">Page whose success rate is to be updated.
		/// 
		/// </param>
		/// <returns> None.
		/// </returns>
		public virtual void  OMincSuccessMeters(System.String sPage)
		{
			lock(PRO_oPageSuccessMeters)
			{
				int iCurCount = 0;
				
				// A page not yet metered starts from zero, so its first call stores 1.
				if (PRO_oPageSuccessMeters.Contains(sPage))
				{
					iCurCount = ((System.Int32) PRO_oPageSuccessMeters[sPage]);
				}
				
				iCurCount++;
				PRO_oPageSuccessMeters[sPage] = (System.Int32) iCurCount;
			} 
		}
		
		/// <summary> Method to increment the failure metering for the requested (logical)
		/// page.<P>
		/// 
		/// </summary>
		/// <param name="sPage">Page whose failure rate is to be updated.
		/// 
		/// </param>
		/// <returns> None.
		/// </returns>
		public virtual void  OMincFailureMeters(System.String sPage)
		{
			lock(PRO_oPageFailureMeters)
			{
				int iCurCount = 0;
				
				if (PRO_oPageFailureMeters.Contains(sPage))
				{
					iCurCount = ((System.Int32) PRO_oPageFailureMeters[sPage]);
				}
				
				iCurCount++;
				PRO_oPageFailureMeters[sPage] = (System.Int32) iCurCount;
			} 
		}
		
		/// <summary> Method to add a mapping from a logical page name to a physical page
		/// name. 
		/// 
		/// </summary>
		/// <param name="sLexRef">The logical page name
		/// </param>
		/// <param name="sPage">The physical page name encapsulated in this object 
		/// 
		/// </param>
		/// <returns> True if the transliteration was successfully added, False
		/// otherwise.  The transliteration is not added if the named
		/// reference is already present in the list. 
		/// </returns>
		/// <exception>  OMException Under 'OM_ILLEGALARG' if the the first or second
		/// input is null or zero length, indicating an internal Software
		/// Error in the source.
		/// </exception>
		public virtual bool OMaddPageRef(System.String sLexRef, System.String sPage)
		{
			lock (this)
			{
				// An empty string is rejected here although OMremovePageRef only rejects null.
				if (sLexRef == null || sLexRef.Length == 0 || sPage == null || sPage.Length == 0)
				{
					throw OMErrors.OMcreate(OMErrors.OM_ILLEGALARG, this, "OMaddPageRef");
				}
				
				if (PRO_oPageMap.Contains(sLexRef) == true)
				{
					// A duplicate logical name is reported by the return value, not by an
					// exception, and the first mapping stays.
					return false;
				}
				else
				{
					PRO_oPageMap[sLexRef] = sPage;
					// Maintain the order in which the physical pages were
					// configured by maintaining the logical mamings in a
					// list.
					PRO_oPageList.Add(sLexRef);
					return true;
				}
			}
		}
		
		/// <summary> Method to add a (logical) page reference that operates on the
		/// physical page which is identified by the operand of this method. This
		/// method is usually called when a logical mapping is not required, for
		/// instance for non-redundant, one-to-one mappings.
		/// 
		/// </summary>
		/// <param name="sPage">The page name that can be accessed using this
		/// encapsulate object.
		/// 
		/// </param>
		/// <returns> True if we were successfully able to add the reference to the
		/// page and False otherwise.
		/// </returns>
		public virtual bool OMaddPageRef(System.String sPage)
		{
			return OMaddPageRef(sPage, sPage);
		}
		
		/// <summary> Method to remove a mapping from a logical page name to a physical
		/// page name contained in this encapsulate object. 
		/// 
		/// </summary>
		/// <param name="sLexRef">The mapping to be removed from the encapsulate
		/// object.
		/// 
		/// </param>
		/// <returns> None.
		/// 
		/// </returns>
		/// <exception>  OMException Under 'OM_ILLEGALARG' if the input is null, indicating 
		/// an internal Software Error in the source or 'OM_MAP_NOT_FOUND'
		/// if the map is not found in the encapsulate object.
		/// </exception>
		public virtual void  OMremovePageRef(System.String sLexRef)
		{
			lock (this)
			{
				if (sLexRef == null)
				{
					throw OMErrors.OMcreate(OMErrors.OM_ILLEGALARG, this, "OMremovePageRef");
				}
				else if (PRO_oPageMap.Contains(sLexRef) != true)
				{
					throw OMErrors.OMcreate(OMErrors.OM_MAP_NOT_FOUND, this, "OMremovePageRef");
				}
				
				PRO_oPageMap.Remove(sLexRef);
				PRO_oPageList.Remove(sLexRef);
			}
		}
		
		/// <summary> Method to get the current list of references from this encapsulate
		/// object.<P>
		/// 
		/// This method cannot be synchronized since it involves the construction of
		/// a new list object that will be processed without any access lock in the
		/// caller.
		/// 
		/// </summary>
		/// <returns> A list containing the strings describing the references
		/// currently known to this Encapsulate.
		/// </returns>
		public virtual System.Collections.IList OMgetPageList()
		{
			// A copy is returned so the caller can iterate after the lock is gone without seeing
			// later changes.
			return new System.Collections.ArrayList(PRO_oPageList);
		}
		
		/// <summary> This method is used to add a package to the list of packages within
		/// this encapsulate that would be used as prefixes to search to find this
		/// encapsulated code. 
		/// 
		/// </summary>
		/// <param name="sPackage">The name of the package to be added to the list
		/// here.
		/// 
		/// </param>
		/// <returns> None
		/// </returns>
		public virtual void  OMaddPackage(System.String sPackage)
		{
			lock (this)
			{
				if (sPackage == null)
				{
					throw OMErrors.OMcreate(OMErrors.OM_ILLEGALARG, this, "OMaddPackage");
				}
				else if (PRO_oPackageList.Contains(sPackage) == true)
				{
					throw OMErrors.OMcreate(OMErrors.OM_PKG_EXISTS, this, "OMaddPackage");
				}
				else
				{
					PRO_oPackageList.Add(sPackage);
				}
			}
		}
		
		/// <summary> This method is used to remove a package to the list of packages within
		/// this encapsulate that would be used as prefixes to search to find this
		/// encapsulated code. 
		/// 
		/// </summary>
		/// <param name="sPackage">The name of the package to be removed from the
		/// list here.
		/// 
		/// </param>
		/// <returns> None.
		/// 
		/// </returns>
		/// <exception>  OMException Under 'OM_ILLEGALARG' if the input is null, indicating
		/// an internal Software Error in the source or 'OM_PKG_NOT_FOUND'
		/// if the package is not registered with the encapsulate object.
		/// </exception>
		public virtual void  OMremovePackage(System.String sPackage)
		{
			lock (this)
			{
				if (sPackage == null)
				{
					throw OMErrors.OMcreate(OMErrors.OM_ILLEGALARG, this, "OMremovePackage");
				}
				else if (PRO_oPackageList.Contains(sPackage) != true)
				{
					throw OMErrors.OMcreate(OMErrors.OM_PKG_NOT_FOUND, this, "OMremovePackage");
				}
				
				PRO_oPackageList.Remove(sPackage);
			}
		}
		
		/// <summary> <P>This method returns a list of the packages configured in
		/// this encapsulate object. This method cannot be synchronized since it
		/// involves the construction of a new list object that will be processed
		/// without any access lock in the caller.
		/// 
		/// </summary>
		/// <returns> The list containing the packages in this encapsulate.
		/// </returns>
		public virtual System.Collections.IList OMgetPackageList()
		{
			return new System.Collections.ArrayList(PRO_oPackageList);
		}
		
		/// <summary> This method obtains a reference to the code encapsulated in this
		/// encapsulate.<P>
		/// 
		/// This method is invokved by clients (verse, generallya) in the system.
		/// 
		/// </summary>
		/// <param name="sLexRef">The logical page for which a reference is sought.
		/// 
		/// </param>
		/// <returns> A reference to the physical page if the logical page is
		/// found.
		/// 
		/// </returns>
		/// <exception>  OMException Under 'OM_ILLEGALARG' if the input is null,
		/// indicating an internal Software Error in the
		/// source or 'OM_MAP_NOT_FOUND' if the map is not found in the
		/// encapsulate object or 'OM_PKG_NOT_FOUND' if the physical page
		/// cannot be found.
		/// </exception>
		public virtual System.Object OMgetObject(System.String sLexRef)
		{
			lock (this)
			{
                System.String sConfPage = null;
                // An unmapped logical name fails here, before any cache or assembly lookup.
                if ((sConfPage = getConfiguredPage(sLexRef)) == null)
                {
                    throw OMErrors.OMcreate(OMErrors.OM_MAP_NOT_FOUND, this, "OMgetObject");
                }

				return getObject(sConfPage);
			}
		}

        public System.String OMgetPageHelp(System.String sPage)
        {
            // Any object that is not an OMPage, such as a callback, raises InvalidCastException
            // here.
            return ((OMPage)OMgetObject(sPage)).OMgetHelp();
        }
		
		/// <summary> Method to get the configured, physical page. Looks in the cache
		/// first and otherwise creates a new instance.
		/// 
		/// </summary>
		/// <param name="sPage">The configured (physical name) of the page to be 
		/// retrieved.
		/// 
		/// </param>
		/// <returns> The encapsulated page.
		/// </returns>
		/// <exception>  OMException Under 'OM_PKG_NOT_FOUND' if the physical page
		/// cannot be found or 'OM_PAGE_CL_FAIL' if a cached page could not
		/// be instantiated.
		/// </exception>
		protected internal virtual System.Object getObject(System.String sPage)
		{
			System.Object oPage = null;

            // The cache is consulted first; on a miss a name with a dot is taken as a full type
            // name, and any other name is tried under each configured package.
            if ((oPage = getCachedObject(sPage)) == null)
            {
		        if (isFullyQualifiedPage(sPage) == true)
		        {
			        oPage = getQualifiedObject(sPage);
		        }
		        else
		        {
			        oPage = getUnqualifiedObject(sPage);
		        }
            }

            if (oPage == null)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PKG_NOT_FOUND, this, "OMgetObject");
            }

			return oPage;
		}

        protected internal virtual System.String getConfiguredPage(System.String sLexRef)
        {
            if (sLexRef == null)
            {
                throw OMErrors.OMcreate(OMErrors.OM_ILLEGALARG, this, "getConfiguredPage");
            }

            return (System.String) PRO_oPageMap[sLexRef];
        }

        protected internal virtual bool isFullyQualifiedPage(System.String sPage)
        {
		    // Any dot counts, so "a.b" is never searched under the package prefixes.
		    if (sPage.IndexOf((Char) '.') == -1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        protected internal virtual System.Object getUnqualifiedObject(System.String sPage)
        {
            System.Object oPage = null;
            System.String sPackage = null;
	        System.Collections.IEnumerator enum_Renamed = PRO_oPackageList.GetEnumerator();
            
            // Packages are tried in the order they were added, and the first that yields a type
            // wins; with no packages the result is null.
            while((oPage == null) && (enum_Renamed.MoveNext()))
            {
                sPackage = (System.String) enum_Renamed.Current;
                
                try
                {
                    oPage = createInstance(sPackage + ".", sPage);
                }
                catch (OMException e)
                {
                    // Only "not found" lets the search move to the next package; any other failure
                    // stops it.
                    if (e.OMgetLastError() != OMErrors.OM_PKG_NOT_FOUND)
                    {
                        throw e;
                    }
                }
            }

            return oPage;
        }

        protected internal virtual System.Object getQualifiedObject(System.String sPage)
        {
            System.Object oPage = null;

            try
            {
                oPage = createInstance(null, sPage);
            }
            catch (OMException e)
            {
                if (e.OMgetLastError() != OMErrors.OM_PKG_NOT_FOUND)
                {
                    throw e;
                }
            }

            return oPage;
        }

        protected internal virtual System.Object getCachedObject(System.String sPage)
        {
            System.Object oPage = null;
            System.Type oPageType = null;

		    // When caching is off, a Type cached earlier is ignored but kept until OMflushCache.
		    if (PRO_bCacheable == true)
		    {      
			    oPageType = (System.Type) PRO_oPageCache[sPage];            
                if (oPageType != null)
                {
				    try
				    {
					    // Each call creates a new instance; only the Type is cached, never the
					    // object.
					    oPage = System.Activator.CreateInstance(oPageType);
				    }
				    catch (System.UnauthorizedAccessException)
				    {
					    throw OMErrors.OMcreate(OMErrors.OM_PAGE_CL_FAIL, this, "getCachedObject");
				    }
				    catch (System.Exception)
				    {
					    throw OMErrors.OMcreate(OMErrors.OM_PAGE_CL_FAIL, this, "getCachedObject");
				    }
                }
		    }

            return oPage;
        }

        protected internal virtual System.Object createInstance(System.String sPackage, System.String sPage)
        {
            System.Type oPageType = null;
            System.Object oPage = null;
            System.String sPath = null;
			// GetCallingAssembly is the assembly that called this method, so a subclass or a
			// caller from another assembly changes where the first lookup happens.
			System.Reflection.Assembly thisAssembly = System.Reflection.Assembly.GetCallingAssembly();

            if (sPackage != null)
            {
                sPath = sPackage + sPage;
            }
            else
            {
                sPath = sPage;
            }

			// Lookup is case sensitive and returns null rather than throwing when the type is
			// missing.
			oPageType = thisAssembly.GetType(sPath, false, false);

			if (oPageType == null)
			{
				// As a fallback we ask all assemblies in the current domain for the type.
				System.AppDomain currentDomain = System.AppDomain.CurrentDomain;
				System.Reflection.Assembly[] myAssemblies = currentDomain.GetAssemblies();
				for (int i = 0; myAssemblies.Length > i; i++)
				{
					oPageType = myAssemblies[i].GetType(sPath, false, false);
					if (oPageType != null)
					{
						thisAssembly = myAssemblies[i];
						break;
					}
				}
				if (oPageType == null)
				{
                    throw OMErrors.OMcreate(OMErrors.OM_PKG_NOT_FOUND, this, "createInstance");
				}
			}

		    if (PRO_bCacheable == true)
		    {
			    // The cache key is the bare page name without the package prefix, so a later hit
			    // bypasses the package search.
			    PRO_oPageCache[sPage] = oPageType;
		    }

		    try
		    {
                // CreateInstance needs a public parameterless constructor; the instance comes from
                // the assembly where the type was found.
                oPage = thisAssembly.CreateInstance(sPath);
		    }
		    catch (System.ArgumentException)
		    {
			    throw OMErrors.OMcreate(OMErrors.OM_CB_CL_FAIL, this, "getObject");
		    }

            return oPage;
        }
	}
}
