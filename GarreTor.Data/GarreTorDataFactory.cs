/*
 * Wraps raw pointers to unmanaged records in managed objects that implement the
 * GarreTor.Interfaces contracts, and reads the records in place without copying them.
 * GarreTorDataFactory is the entry point: Init prepares a pid, and GetGarreTorData looks up that
 * pid's ShMemReader through Module1.aar and returns an MwGarreTorData whose AppDomains property
 * yields a list wrapper. Each list wrapper hands out an iterator that starts on the first node and
 * steps onward through Module1 calls, and a Converter class turns each node into a record wrapper.
 * List and iterator wrappers keep the pid rather than a reader, and fetch the reader again for
 * every Count, lookup and step.
 */
using System;
using System.Runtime.CompilerServices;

namespace GarreTor.Data {
	using GarreTor;
	using GarreTor.Interfaces;

    /// <summary>
    /// Keeps the record pointer rather than a copy, so OwnerModule reflects the record's contents
    /// at the moment it is read.
    /// </summary>
    internal unsafe class MwDocumentInfo : IDocumentInfo {

        public MwDocumentInfo(DocumentRecord *docRec, int pid) {
            _docRec = docRec;
            _pid = pid;
        }

#region IDocumentInfo Members

		public virtual int OwnerModule {
            get {  
                // Treats the first four bytes of DocumentRecord as OwnerModule, so that field must
                // stay at offset zero of the record layout.
                return *(int*)_docRec;
            }
        }
#endregion

        private DocumentRecord *_docRec;
        private int             _pid;
    }

    internal unsafe class DocumentInfoConverter {
        /// <summary>
        /// Like the other Converter classes, takes a pointer and a pid so the iterators can build
        /// wrappers with one uniform call.
        /// </summary>
        public static IDocumentInfo Convert(DocumentRecord *dr, int pid) {
            return new MwDocumentInfo(dr, pid);
        }
    }

    internal unsafe class MwSequencePoint : ISequencePoint {

		public MwSequencePoint(SequencePoint* sequencePoint) {
			_sequencePoint = sequencePoint;
		}

#region ISequencePoint Members
		public virtual int VisitCounter {
			get {
				// Reads the counter straight from the record on each access; the wrapper caches no
				// value.
				return *(int*)_sequencePoint;
			}
		}
#endregion

		private SequencePoint *_sequencePoint;
	}

	internal unsafe class SequencePointConverter {
		/// <summary>
		/// MwSequencePoint stores only the pointer, so the pid passed here goes no further.
		/// </summary>
		public static ISequencePoint Convert(SequencePoint* sp, int pid) {
			return new MwSequencePoint(sp);
		}
	}
    internal class Int32Converter {
        public static int Convert(UInt32 i, int pid) {
            // Reinterprets the bits without a range check: in the default unchecked context
            // 4294967295 becomes -1 and 2147483648 becomes -2147483648.
            return (int)i;
        }
    }

	internal unsafe class MwMethodInfo : IMethodInfo {

		public MwMethodInfo(MethodInfo* methodInfo, int pid) {
			_methodInfo = methodInfo;
			_pid = pid;
		}

#region IMethodInfo Members
		public virtual int MethodDef {
			get {                  
				return *(int*)_methodInfo;
			}
		}
        public virtual long NcMethodID
        {
            get
            {
                // Unlike MethodDef, this value is not a field read but the result of Module1.aaw
                // on the record, widened to long.
                return (long)Module1.aaw(_methodInfo);
            }
        }
#endregion

		private MethodInfo *_methodInfo;
		private int _pid;
	}

    /// <summary>
    /// Indexable view over sequence points that exposes a count and random access instead of the
    /// iterator the list classes use.
    /// </summary>
    internal unsafe class ShMemSequencePointVector : IShMemVector<ISequencePoint>
    {
        public ShMemSequencePointVector(ShMemVectorRoot *vector, int pid)
		{
			_root = vector;
			_pid = pid;
		}

#region IShMemVector Members
		public virtual int Count {
			get {
				return (int)Module1.abp(_root);
			}
		}

		public virtual ISequencePoint this[int index] { 
			get { 
				// Builds a fresh MwSequencePoint on every access using the pid's ShMemReader.
				// Callers must keep index between 0 and Count - 1, because the cast to ulong turns
				// -1 into 18446744073709551615.
				return SequencePointConverter.Convert(Module1.abq(_root, (ulong)index, Module1.aar((uint)_pid)), _pid);
			}
		} 

		public virtual void Add(ISequencePoint elem) {
		}
#endregion

		private unsafe ShMemVectorRoot* _root;
		private int _pid;
	}    

	internal unsafe class MethodInfoConverter {
		public static IMethodInfo Convert(MethodInfo *mi, int pid) {
			return new MwMethodInfo(mi, pid);
		}
	}

	internal unsafe class MwClassInfo : IClassInfo {

		public MwClassInfo(ClassInfo* classInfo, int pid) {
			_classInfo = classInfo;
			_pid = pid;
		}
#region IClassInfo Members
		public virtual int TypeDefToken {
			get {                  
				return *(int*)_classInfo;
			}
		}
#endregion

		private ClassInfo *_classInfo;
		private int _pid;
	}

    /// <summary>
    /// List view over method nodes: IsEmpty consults only the root, while Count and GetIterator
    /// also need the ShMemReader found by pid.
    /// </summary>
    internal unsafe class ShMemMethodInfoList : IShMemList<IMethodInfo>
    {
        public ShMemMethodInfoList(ShMemMethodListRoot *list, int pid)
		{
			_root = list;
			_pid = pid;
		}

#region IShMemList Members
		public virtual bool IsEmpty() {
			return Module1.abr(_root);
		}

		public virtual int Count {
			get {
				return Module1.abs(_root, Module1.aar((uint)_pid));
			}
		}

		public virtual void Add(IMethodInfo elem) {
		}

		public virtual IShMemIterator<IMethodInfo> GetIterator() {
            ShMemMethodNode *mi = Module1.acm(_root, Module1.aar((uint)_pid));
			// A null first node and a list that reports empty both give null instead of an
			// iterator, so callers must check for null before reading Value.
			if (mi == null || Module1.abr(_root)) {
                return null;
            }
            // The iterator begins on the first node, so Value is readable before any MoveNext
            // call.
            return new ShMemMethodInfoIterator(_root, mi, _pid);
		}
#endregion

		private ShMemMethodListRoot* _root;
		private int _pid;
	}

    internal unsafe class ClassInfoConverter {
        public static IClassInfo Convert(ClassInfo *ci, int pid) {
            return new MwClassInfo(ci, pid);
        }
    }

	internal unsafe class MwModuleInfo : IModuleInfo {

		public MwModuleInfo(ModuleInfo* moduleInfo, int pid) {
			_moduleInfo = moduleInfo;
			_pid = pid;
		}
#region IModuleInfo Members
		public virtual int NcModuleId {
			get {
				return *(int*)_moduleInfo;
			}
		}
#endregion
#region IModuleInfo Members
		public virtual int NcAssemblyID {
			get {
				// Taken from the static Assembly.NcAssemblyId, not from _moduleInfo, so it does
				// not depend on which module record this wrapper holds.
				return Assembly.NcAssemblyId;
			}
		}
#endregion

		private ModuleInfo *_moduleInfo;
		private int _pid;
	}

    /// <summary>
    /// Same shape as ShMemMethodInfoList, but every step goes through the class-list Module1 calls
    /// and yields IClassInfo wrappers.
    /// </summary>
    internal unsafe class ShMemClassInfoList : IShMemList<IClassInfo>
    {
        public ShMemClassInfoList(ShMemClassListRoot *list, int pid) {
			_root = list;
			_pid = pid;
		}

#region IShMemList Members
		public virtual bool IsEmpty() {
			return Module1.abt(_root);
		}

		public virtual int Count {
			get {
				return Module1.abu(_root, Module1.aar((uint)_pid));
			}
		}

		public virtual void Add(IClassInfo elem) {
		}

		public virtual IShMemIterator<IClassInfo> GetIterator() {
			ShMemClassNode *ci = Module1.acp(_root, Module1.aar((uint)_pid));
			// The first node is fetched before the emptiness test, so Module1.acp runs even for a
			// list that then turns out empty.
			if (ci == null || Module1.abt(_root)) {
                return null;
            }
            return new ShMemClassInfoIterator(_root, ci, _pid);
		}

#endregion

		private ShMemClassListRoot* _root;
		private int _pid;
	}

    internal unsafe class ModuleInfoConverter {
        public static IModuleInfo Convert(ModuleInfo *mi, int pid)
        {
            return new MwModuleInfo(mi, pid);
        }
    }
    
    internal unsafe class MwAppDomainInfo : IAppDomainInfo
    {

        public MwAppDomainInfo(AppDomainInfo *appDomainInfo, int pid) {
            _appDomainInfo = appDomainInfo;
            _pid = pid;           
        }

        #region IAppDomainInfo Members
        public virtual int NcAppDomainId {
            get {
                // The app domain id is the first int of the AppDomainInfo block, whose declared
                // size is 32 bytes.
                return *(int*)_appDomainInfo;
            }
        }
        #endregion

#region Data
        private AppDomainInfo *_appDomainInfo;
        private int _pid;
#endregion

    }

    internal unsafe class AppDomainInfoConverter {
        public static IAppDomainInfo Convert(AppDomainInfo *adi, int pid) {
            return new MwAppDomainInfo(adi, pid);
        }
    }
    
#region Utility
    internal unsafe class MwAssemblyInfo : IAssemblyInfo
    {
        #region AssemblyInfo
        public MwAssemblyInfo(AssemblyInfo *assemblyInfo, int pid) {
            _assemblyInfo = assemblyInfo;
            _pid = pid;
        }
        #endregion

        #region IAssemblyInfo Members
        public virtual int NcAssemblyId {
            get {
                // Reads the assembly id from offset zero of the AssemblyInfo record.
                return *(int*)_assemblyInfo;
            }
        }
        #endregion

        #region Data
        private AssemblyInfo *_assemblyInfo;
        private int _pid;
        #endregion
    }

    #region Utility
    internal unsafe class AssemblyInfoConverter {
        public static IAssemblyInfo Convert(AssemblyInfo *ai, int pid) {
            return new MwAssemblyInfo(ai, pid);
        }
    }

	internal unsafe class MwGarreTorData : INCoverData {

		public MwGarreTorData(GarreTorData* data, int pid) {
			_data = data;
			_pid = pid;
		}

		#region INCoverData Members
		public virtual int Pid {
			get {
				// Returns the pid given at construction, the same one passed on to the list built
				// by AppDomains.
				return _pid;
			}
		}

		/// <summary>
		/// A new list wrapper is built on each access; every wrapper points at the same root, so
		/// discarding one loses no state.
		/// </summary>
		public virtual IShMemList<IAppDomainInfo> AppDomains {
			get {
				// The data block is reinterpreted as the app domain list root, so that root must
				// sit at offset zero of GarreTorData.
				return new ShMemAppDomainInfoList((ShMemAppDomainListRoot*)_data, _pid);
			}
		}

		#endregion

		#region Data
		private GarreTorData *_data;
		private int _pid;
		#endregion
	}

    /// <summary>
    /// First list of the hierarchy reached through MwGarreTorData.AppDomains; its iterator yields
    /// IAppDomainInfo wrappers built over each node.
    /// </summary>
    internal unsafe class ShMemAppDomainInfoList : IShMemList<IAppDomainInfo>
	{
		public ShMemAppDomainInfoList(ShMemAppDomainListRoot *list, int pid)
		{
			_root = list;
			_pid = pid;
		}

		#region IShMemList Members
		public virtual bool IsEmpty() {
			return Module1.abv(_root);
		}

		public virtual int Count {
			get {
				return Module1.abw(_root, Module1.aar((uint)_pid));
			}
		}

		public virtual void Add(IAppDomainInfo elem) {
		}

		public virtual IShMemIterator<IAppDomainInfo> GetIterator() {
			ShMemAppDomainNode *adi = Module1.acs(_root, Module1.aar((uint)_pid));
			// Returns null instead of an empty iterator, because iterator construction rejects a
			// null node.
			if (adi == null || Module1.abv(_root)) {
                return null;
            }
            return new ShMemAppDomainInfoIterator(_root, adi, _pid);
		}
		#endregion

		#region Data
		private ShMemAppDomainListRoot *_root;
		private int _pid;
		#endregion
	}

	internal unsafe class ShMemAssemblyInfoList : IShMemList<IAssemblyInfo>
	{
		public ShMemAssemblyInfoList(ShMemAssemblyListRoot *list, int pid)
		{
			_root = list;
			_pid = pid;
		}

		#region IShMemList Members
		public virtual bool IsEmpty() {
			return Module1.abx(_root);
		}

		public virtual int Count {
			get {
				return Module1.aby(_root, Module1.aar((uint)_pid));
			}
		}

		public virtual void Add(IAssemblyInfo elem) {
		}

		public virtual IShMemIterator<IAssemblyInfo> GetIterator() {
			// Module1.acv supplies the first node here, and Module1.acx, inside the iterator,
			// supplies each following one.
			ShMemAssemblyNode *ai = Module1.acv(_root, Module1.aar((uint)_pid));
			if (ai == null || Module1.abx(_root)) {
                return null;
            }
            return new ShMemAssemblyInfoIterator(_root, ai, _pid);
		}
		#endregion

		#region Data
		private ShMemAssemblyListRoot *_root;
		private int _pid;
		#endregion
	}

    internal unsafe class ShMemModuleInfoList : IShMemList<IModuleInfo>
    {
        public ShMemModuleInfoList(ShMemModuleListRoot *list, int pid)
		{
			_root = list;
			_pid = pid;
		}

        #region IShMemList Members
        public virtual bool IsEmpty() {
            return Module1.abz(_root);
        }

        public virtual int Count {
            get {
                return Module1.aca(_root, Module1.aar((uint)_pid));
            }
        }

        public virtual void Add(IModuleInfo elem) {
        }

        public virtual IShMemIterator<IModuleInfo> GetIterator() {
			ShMemModuleNode *mi = Module1.acy(_root, Module1.aar((uint)_pid));
			// An empty result is null, never an iterator positioned past the end.
			if (mi == null || Module1.abz(_root)) {
                return null;
            }
            return new ShMemModuleInfoIterator(_root, mi, _pid);
		}
        #endregion

        #region Data
        private ShMemModuleListRoot *_root;
        private int _pid;
        #endregion
    }

	/// <summary>
	/// Document list view; its iterator converts each node into an MwDocumentInfo through
	/// DocumentInfoConverter.
	/// </summary>
	internal unsafe class ShMemDocumentInfoList : IShMemList<IDocumentInfo>
	{
		public ShMemDocumentInfoList(ShMemDocumentListRoot *list, int pid)
		{
			_root = list;
			_pid = pid;
		}

		#region IShMemList Members
		public virtual bool IsEmpty() {
			return Module1.abn(_root);
		}

		public virtual int Count {
			get {
				return Module1.abo(_root, Module1.aar((uint)_pid));
			}
		}

		public virtual void Add(IDocumentInfo elem) {
		}

		public virtual IShMemIterator<IDocumentInfo> GetIterator() {
			ShMemDocumentNode *di = Module1.aci(_root, Module1.aar((uint)_pid));
            if (di == null || Module1.abn(_root)) {
                return null;
            }
            return new ShMemDocumentInfoIterator(_root, di, _pid);
		}
		#endregion

		#region Data
		private ShMemDocumentListRoot *_root;
		private int _pid;
		#endregion
	}

	/// <summary>
	/// Public entry point: call Init before GetGarreTorData for the same pid, and call Release when
	/// done.
	/// </summary>
	public unsafe class GarreTorDataFactory {

		/// <summary>
		/// All members are static, so an instance carries no state.
		/// </summary>
		public GarreTorDataFactory() {
		}

		public static void Init(int pid, bool useglobalmap) {
			// Passes the pid, as unsigned, and the global map flag to Module1.aaq; the later calls
			// find per-pid state through Module1.aar instead of through this class.
			Module1.aaq((uint)pid, useglobalmap);
		}

		public static INCoverData GetGarreTorData(int pid) {
            ShMemReader *shMemReader = Module1.aar((uint)pid);
			// Each call wraps the pointer that Module1.aak returns for this reader and a fixed
			// argument, reinterpreted as GarreTorData, in a new MwGarreTorData.
			return new MwGarreTorData((GarreTorData*)Module1.aak(shMemReader, 16777236u), pid);
		}

		public static void Release(int pid) {
            // The reader is looked up by pid again rather than kept from Init, then handed to
            // Module1.aas.
            ShMemReader *shMemReader = Module1.aar((uint)pid);
			Module1.aas(shMemReader);
		}
    }

#endregion
#endregion
    
	#region ShMemIterator Implementation
    /// <summary>
    /// Cursor over method nodes that starts on a valid element: read Value, then call MoveNext and
    /// stop when it returns false.
    /// </summary>
    internal unsafe class ShMemMethodInfoIterator : IShMemIterator<IMethodInfo>{
        internal ShMemMethodInfoIterator(ShMemMethodListRoot *list, ShMemMethodNode *node, int pid) {
            // Rejecting a null node guarantees that Value works at least once; GetIterator filters
            // out a null first node before calling here.
            if (list == null || node == null) {
                throw new ArgumentNullException("List pointer and Node pointer may not be NULL.");
            }
            _list = list;
            _node = node;
            _pid = pid;
        }

        #region IShMemIterator Members      

        public virtual IMethodInfo Value {
            get {
                // _node becomes null only when MoveNext steps past the last node, so this throw
                // marks a read after the end.
                if (_node == null) {
                    throw new InvalidOperationException("Moved past the end of the collection.");
                }
                // The node pointer is reinterpreted as the MethodInfo record, so the record must
                // begin at offset zero of ShMemMethodNode.
                return MethodInfoConverter.Convert((MethodInfo*)_node, _pid);
            }
        }


        public virtual bool MoveNext() {
            // Steps from the current node using the list root and the pid's ShMemReader. Once
            // false is returned, _node stays null, and a further call passes null as the current
            // node.
            _node = Module1.aco(_list, _node, Module1.aar((uint)_pid));
            return (_node != null ? true : false);
        }

        #endregion

        private ShMemMethodListRoot* _list;
        private ShMemMethodNode* _node;
        private int _pid;
    }

    /// <summary>
    /// Same cursor contract as the method iterator, over class nodes, with Module1.acr as the step.
    /// </summary>
    internal unsafe class ShMemClassInfoIterator : IShMemIterator<IClassInfo>
    {
        internal ShMemClassInfoIterator(ShMemClassListRoot *list, ShMemClassNode *node, int pid) {
            if (list == null || node == null) {
                throw new ArgumentNullException("List pointer and Node pointer may not be NULL.");
            }
            _list = list;
            _node = node;
            _pid = pid;
        }

        #region IShMemIterator Members

        public virtual IClassInfo Value {
            get {
                if (_node == null) {
                    throw new InvalidOperationException("Moved past the end of the collection.");
                }
                // Class nodes are reinterpreted as ClassInfo records, so both must share their
                // starting address.
                return ClassInfoConverter.Convert((ClassInfo*)_node, _pid);
            }
        }
        public virtual bool MoveNext() {
            _node = Module1.acr(_list, _node, Module1.aar((uint)_pid));
            return (_node != null ? true : false);
        }

        #endregion

        private ShMemClassListRoot* _list;
        private unsafe ShMemClassNode* _node;
        private int _pid;
    }

    internal unsafe class ShMemAppDomainInfoIterator : IShMemIterator<IAppDomainInfo>
    {
        internal ShMemAppDomainInfoIterator(ShMemAppDomainListRoot *list, ShMemAppDomainNode *node, int pid) {
            if (list == null || node == null) {
                throw new ArgumentNullException("List pointer and Node pointer may not be NULL.");
            }
            _list = list;
            _node = node;
            _pid = pid;
        }

        #region IShMemIterator Members

        public virtual IAppDomainInfo Value {
            get {
                if (_node == null) {
                    throw new InvalidOperationException("Moved past the end of the collection.");
                }
                // Each Value read allocates a new MwAppDomainInfo over the same node; wrappers are
                // not cached.
                return AppDomainInfoConverter.Convert((AppDomainInfo*)_node, _pid);
            }
        }

        public virtual bool MoveNext() {
            // Module1.acu steps the app domain list; reaching the end leaves _node null and makes
            // Value throw.
            _node = Module1.acu(_list, _node, Module1.aar((uint)_pid));
            return (_node != null ? true : false);
        }
        #endregion        

        private ShMemAppDomainListRoot* _list;
        private ShMemAppDomainNode* _node;        
        private int _pid;
    }

    internal unsafe class ShMemAssemblyInfoIterator : IShMemIterator<IAssemblyInfo>
	{
		internal ShMemAssemblyInfoIterator(ShMemAssemblyListRoot *list, ShMemAssemblyNode *node, int pid) {
			if (list == null || node == null) {
				throw new ArgumentNullException("List pointer and Node pointer may not be NULL.");
			}
			_list = list;
			_node = node;
			_pid = pid;
		}

		#region IShMemIterator Members

		public virtual IAssemblyInfo Value {
			get {
				if (_node == null) {
					throw new InvalidOperationException("Moved past the end of the collection.");
				}
				// The assembly node and the AssemblyInfo record share one address, read through
				// MwAssemblyInfo.
				return AssemblyInfoConverter.Convert((AssemblyInfo*)_node, _pid);
			}
		}

		public virtual bool MoveNext() {
			_node = Module1.acx(_list, _node, Module1.aar((uint)_pid));
			return (_node != null ? true : false);
		}
		#endregion        

		private ShMemAssemblyListRoot* _list;
		private ShMemAssemblyNode* _node;        
		private int _pid;
	}

    internal unsafe class ShMemModuleInfoIterator : IShMemIterator<IModuleInfo>
    {
        internal ShMemModuleInfoIterator(ShMemModuleListRoot *list, ShMemModuleNode *node, int pid) {
            if (list == null || node == null) {
                throw new ArgumentNullException("List pointer and Node pointer may not be NULL.");
            }
            _list = list;
            _node = node;
            _pid = pid;
        }

        #region IShMemIterator Members      

        public virtual IModuleInfo Value {
            get {
                if (_node == null) {
                    throw new InvalidOperationException("Moved past the end of the collection.");
                }
                return ModuleInfoConverter.Convert((ModuleInfo*)_node, _pid);
            }
        }

        public virtual bool MoveNext() {
            // Module1.ada steps module nodes with the same null-at-end rule.
            _node = Module1.ada(_list, _node, Module1.aar((uint)_pid));
            return (_node != null ? true : false);
        }

        #endregion

        private ShMemModuleListRoot* _list;
        private ShMemModuleNode* _node;
        private int _pid;
    }

    internal unsafe class ShMemDocumentInfoIterator : IShMemIterator<IDocumentInfo>
	{
		internal ShMemDocumentInfoIterator(ShMemDocumentListRoot *list, ShMemDocumentNode *node, int pid) {
			if (list == null || node == null) {
				throw new ArgumentNullException("List pointer and Node pointer may not be NULL.");
			}
			_list = list;
			_node = node;
			_pid = pid;
		}

		#region IShMemIterator Members      

		public virtual IDocumentInfo Value {
			get {
				if (_node == null) {
					throw new InvalidOperationException("Moved past the end of the collection.");
				}
				// The node is reinterpreted as a DocumentRecord, whose first int is OwnerModule.
				return DocumentInfoConverter.Convert((DocumentRecord*)_node, _pid);
			}
		}

		public virtual bool MoveNext() {
			// Module1.ack steps document nodes; false means no node follows.
			_node = Module1.ack(_list, _node, Module1.aar((uint)_pid));
			return (_node != null ? true : false);
		}

		#endregion

		private ShMemDocumentListRoot* _list;
		private ShMemDocumentNode* _node;
		private int _pid;
	}
	#endregion
}
