/*
 * Provides two helpers: AssemblyInfoHelper reads identity and version details from one assembly's
 * attributes and file version resource, and BandwidthQueue keeps a sliding window of timestamped
 * sizes and reports their sum divided by the window length in seconds. A BandwidthQueue can
 * forward each Add to a shared instance with a 10-second window that is created on first use.
 * Queue reads and writes happen under a lock on the queue object.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Collections;

namespace PRIRONOR.Util
{
	public class AssemblyInfoHelper
	{
		Assembly m_Assembly;
		/// <summary>
		/// Binds to the assembly whose code called this constructor, as Assembly.GetCallingAssembly
		/// reports it.
		/// </summary>
		public AssemblyInfoHelper()
		{
			m_Assembly = Assembly.GetCallingAssembly();
		}
		public AssemblyInfoHelper(Type type)
		{
			m_Assembly = Assembly.GetAssembly(type);
		}

		/// <summary>
		/// Returns the first attribute of type T on the assembly and throws
		/// InvalidOperationException when there is none, so each attribute-based property below
		/// throws for an assembly that lacks that attribute.
		/// </summary>
		T CustomAttributes<T>() where T : Attribute
		{
			object[] attributes = m_Assembly.GetCustomAttributes(typeof(T), false);
			if (attributes != null && attributes.Length > 0)
			{
				return (T)attributes[0];
			}
			throw new InvalidOperationException();
		}

		public string Title
		{
			get
			{
				var attr = CustomAttributes<AssemblyTitleAttribute>();
				return attr.Title;
			}
		}
		public string Description
		{
			get
			{
				return CustomAttributes<AssemblyDescriptionAttribute>().Description;
			}
		}
		public string Company
		{
			get
			{
				return CustomAttributes<AssemblyCompanyAttribute>().Company;
			}
		}
		public string Product
		{
			get
			{
				return CustomAttributes<AssemblyProductAttribute>().Product;
			}
		}
		public string Copyright
		{
			get
			{
				return CustomAttributes<AssemblyCopyrightAttribute>().Copyright;
			}
		}
		public string Trademark
		{
			get
			{
				return CustomAttributes<AssemblyTrademarkAttribute>().Trademark;
			}
		}
		public Version AssemblyVersion
		{
			get
			{
				return m_Assembly.GetName().Version;
			}
		}
        public string AssemblyVersionStr
        {
            get
            {
                return AssemblyVersion.ToString();
            }
        }
		public string FileVersion
		{
			get
			{
				// Reads the version resource of the file at Assembly.Location; FileName and
				// FilePath read the same resource.
				FileVersionInfo info = FileVersionInfo.GetVersionInfo(m_Assembly.Location);
				return info.FileVersion;
			}
		}
		public string Guid
        {
            get
            {
                return CustomAttributes<GuidAttribute>().Value;
            }
        }
    public string FileName
		{
			get
			{
				FileVersionInfo info = FileVersionInfo.GetVersionInfo(m_Assembly.Location);
				return info.OriginalFilename;
			}
		}
		public string FilePath
		{
			get
			{
				FileVersionInfo info = FileVersionInfo.GetVersionInfo(m_Assembly.Location);
				return info.FileName;
			}
		}
	}
    
		
	public class BandwidthQueue
	{
		const int AUTO_TRIM_FREQ = 40;
		public static BandwidthQueue _global;
		/// <summary>
		/// Created on first access through the private constructor, which stores itself in _global;
		/// the new instance is not kept here because that constructor assigns it.
		/// </summary>
		public static BandwidthQueue Global
		{
			get
			{
				if (_global == null)
				{
					new BandwidthQueue(10, (object)null);
				}
				return _global;
			}
		}
		struct dataInType
		{
			public long time;
			public int  size;
			public dataInType Copy()
			{
				dataInType data;
				data.time = this.time;
				data.size = this.size;
				return data;
			}
		}

		private Queue<dataInType> queue = new Queue<dataInType>(500);
		/// <summary>
		/// Scratch record reused by Add, which enqueues a copy of it.
		/// </summary>
		dataInType lastone;
		int cnt = 0;
		long timePeriodTicks = 0;
		long timePeriod = 0;
		long totalsize;

		/// <summary>
		/// period is in seconds, sets how old a sample may be before TrimQueue drops it, and is the
		/// divisor in GetBandwidth. The seeded zero-size sample is dropped once it is older than
		/// the period.
		/// </summary>
		public BandwidthQueue(int period = 7, bool autoUpdateGlobal = true)
		{
			AutoUpdateGlobal = autoUpdateGlobal;

			this.lastone.time = DateTime.UtcNow.Ticks;
			this.lastone.size = 0;
			this.queue.Enqueue(this.lastone);
			this.totalsize = 0;
			timePeriod = period;
			timePeriodTicks = period * TimeSpan.TicksPerSecond;

		}
        private BandwidthQueue(int period, object IsGlobal) : this(period, false)
        {
			_global = this;
            AutoUpdateGlobal = false;
        }


		bool _autoUpdateGlobal     = false;
		/// <summary>
		/// The setter forces false on the global instance, so Add on the global never forwards to
		/// itself.
		/// </summary>
		public bool AutoUpdateGlobal
		{
			get
			{
				return _autoUpdateGlobal;
			}
			set
			{
				_autoUpdateGlobal = value && (this != _global);
			}
		}


        /// <summary>
        /// Drops samples from the head while they are older than the period and subtracts their
        /// sizes from totalsize; it stops at the first recent sample because Add enqueues samples
        /// in time order.
        /// </summary>
        private void TrimQueue()
		{
			lock (this.queue)
			{
				long nowTick = DateTime.UtcNow.Ticks;
				while (this.queue.Count > 0)
				{
					dataInType val = this.queue.Peek();
					if (nowTick - val.time > this.timePeriodTicks)
					{
						val = queue.Dequeue();
						totalsize -= val.size;
					}
					else
					{
						break;
					}
				}

			}
		}
	
		/// <summary>
		/// Negative sizes are ignored, and a sample goes to Global before it is recorded here.
		/// Trimming runs on every 41st call, because cnt++ compares the old value with 40;
		/// GetBandwidth trims before reading, so stale samples between trims do not change its
		/// result.
		/// </summary>
		public void Add(int size)
		{
			if (size < 0) return;
			if (AutoUpdateGlobal)
				Global.Add(size);
			lock (this.queue)
			{
				this.lastone.time = DateTime.UtcNow.Ticks;
				this.lastone.size = size;

				this.queue.Enqueue(this.lastone.Copy());
				totalsize += size;
			}

			if (cnt++ == AUTO_TRIM_FREQ)
			{
				cnt = 0;
				TrimQueue();
			}
		}

        int _cachedBandwidth = 0;
		public int GetBandwidth()
		{
			long buf;
			int rc = 0;
			lock (this.queue)
			{
				// Locking the same object again is allowed because Monitor locks are reentrant.
				TrimQueue();
				if (this.queue.Count == 0)
					return 0;
				buf = totalsize;
			}
			try
			{
				// Example: 5,000 bytes recorded in a 10-second window gives 500 per second. If the
				// quotient is too large for Int32 or the period is 0, the exception is caught, 0
				// is returned and the cached value keeps its last result.
				rc = Convert.ToInt32(buf / timePeriod);
                _cachedBandwidth = rc;
            }
			catch (Exception)
			{
			}
			return rc;
		}
        /// <summary>
        /// Last value from a successful GetBandwidth call; 0 before the first one.
        /// </summary>
        public int CachedBandwidth
        {
            get
            {
                return _cachedBandwidth;
            }
        }
    }

}
