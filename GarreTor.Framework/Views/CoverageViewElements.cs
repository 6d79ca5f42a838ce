/*
 * Builds the tree below a view. Modules hold classes, namespaces are derived from class names,
 * classes hold nested classes, methods and properties, and methods hold sequence and branch
 * points. GetClass and GetMethod create elements on first request and link each one into every
 * list that refers to it, so a name yields one element within its owner. Each element passes a
 * parent to the base class, which decides exclusion inheritance, and lists its methods through
 * AllMethods, from which the base counts figures; a point counts itself instead. Signature strings
 * are chained upward from the module name down to a point's position.
 */
using System.Collections.Generic;
using System.Linq;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.View;

namespace GarreTor.Framework.Views
{
    /// <summary>
    /// A module (one assembly) of the view; its namespaces follow from its class names.
    /// </summary>
    public class CoverageViewModule : CoverageViewElement, ICoverageViewModule
    {
        /// <summary>
        /// Maps a full name to its class, so GetClass returns the one instance for each name.
        /// </summary>
        private readonly Dictionary<string, CoverageViewClass> _classesByName = new Dictionary<string, CoverageViewClass>();

        internal CoverageViewModule(CoverageView view, string name, string assemblyName)
            : base(view, view)
        {
            Name = name;
            AssemblyName = assemblyName;
            NamespaceList = new List<CoverageViewNamespace>();
            ClassList = new List<CoverageViewClass>();
        }

        public string Name { get; private set; }
        public string AssemblyName { get; private set; }
        internal List<CoverageViewNamespace> NamespaceList { get; private set; }

        /// <summary>
        /// Every class of the module, nested ones included, in the order they were added.
        /// </summary>
        internal List<CoverageViewClass> ClassList { get; private set; }

        public override CoverageViewElementType ElementType { get { return CoverageViewElementType.Module; } }
        public override string DisplayName { get { return Name; } }
        public override string ElementName { get { return AssemblyName; } }
        public override string Signature { get { return Name; } }

        public IEnumerable<ICoverageViewNamespace> Namespaces { get { return NamespaceList; } }
        public IEnumerable<ICoverageViewClass> Classes { get { return ClassList; } }
        public IEnumerable<ICoverageViewMethod> Methods { get { return AllMethods(); } }

        internal override IEnumerable<CoverageViewMethod> AllMethods()
        {
            // ClassList already holds nested classes, so each method is listed once without
            // recursing.
            return ClassList.SelectMany(c => c.MethodList);
        }

        /// <summary>
        /// The class of that full name, added with its namespace and enclosing classes when it is
        /// not there yet. Nested classes are named Outer+Inner.
        /// </summary>
        internal CoverageViewClass GetClass(string fullName)
        {
            CoverageViewClass cls;
            // An existing name returns here, so a class is created and listed only once.
            if (_classesByName.TryGetValue(fullName, out cls))
            {
                return cls;
            }
            int plus = fullName.LastIndexOf('+');
            // Enclosing classes are created first, by recursion: A.B+C+D creates A.B+C, which in
            // turn creates A.B.
            CoverageViewClass parentClass = plus < 0 ? null : GetClass(fullName.Substring(0, plus));
            // The namespace comes from the outermost class name only: for A.B+C+D it is A. A name
            // without a dot goes to the empty, global namespace.
            string outerName = fullName.Split('+')[0];
            int dot = outerName.LastIndexOf('.');
            string namespaceName = dot < 0 ? string.Empty : outerName.Substring(0, dot);
            var ns = NamespaceList.FirstOrDefault(n => n.Name == namespaceName);
            if (ns == null)
            {
                ns = new CoverageViewNamespace(this, namespaceName);
                NamespaceList.Add(ns);
            }
            // A nested class takes its enclosing class as its parent and any other class takes its
            // namespace; this parent is where exclusion is inherited from.
            cls = new CoverageViewClass(this, ns, parentClass, fullName);
            _classesByName.Add(fullName, cls);
            ClassList.Add(cls);
            // The class joins the module's list and its namespace's list, and, when nested, its
            // enclosing class's list. Namespace lists therefore include nested classes as well.
            ns.ClassList.Add(cls);
            if (parentClass != null)
            {
                parentClass.NestedList.Add(cls);
            }
            return cls;
        }
    }

    public class CoverageViewNamespace : CoverageViewElement, ICoverageViewNamespace
    {
        internal CoverageViewNamespace(CoverageViewModule module, string name)
            : base(module.View, module)
        {
            Module = module;
            Name = name;
            ClassList = new List<CoverageViewClass>();
        }

        public string Name { get; private set; }
        internal CoverageViewModule Module { get; private set; }
        internal List<CoverageViewClass> ClassList { get; private set; }

        public override CoverageViewElementType ElementType { get { return CoverageViewElementType.Namespace; } }
        public override string DisplayName { get { return Name.Length == 0 ? "(global namespace)" : Name; } }
        public override string ElementName { get { return Name; } }
        /// <summary>
        /// Prefixed with the module name because one namespace name can occur in several modules.
        /// </summary>
        public override string Signature { get { return Module.Name + "!" + Name; } }

        public IEnumerable<ICoverageViewClass> Classes { get { return ClassList; } }
        public IEnumerable<ICoverageViewMethod> Methods { get { return AllMethods(); } }

        internal override IEnumerable<CoverageViewMethod> AllMethods()
        {
            // The namespace's list already includes nested classes, so no recursion is needed.
            return ClassList.SelectMany(c => c.MethodList);
        }
    }

    public class CoverageViewClass : CoverageViewElement, ICoverageViewClass
    {
        internal CoverageViewClass(CoverageViewModule module, CoverageViewNamespace ns, CoverageViewClass parentClass, string fullName)
            : base(module.View, (CoverageViewElement)parentClass ?? ns)
        {
            Module = module;
            ParentClassElement = parentClass;
            FullName = fullName;
            NestedList = new List<CoverageViewClass>();
            MethodList = new List<CoverageViewMethod>();
            PropertyList = new List<CoverageViewProperty>();
        }

        public string FullName { get; private set; }
        internal CoverageViewModule Module { get; private set; }
        internal CoverageViewClass ParentClassElement { get; private set; }
        internal List<CoverageViewClass> NestedList { get; private set; }
        internal List<CoverageViewMethod> MethodList { get; private set; }
        internal List<CoverageViewProperty> PropertyList { get; private set; }

        public override CoverageViewElementType ElementType { get { return CoverageViewElementType.Class; } }

        public override string DisplayName
        {
            // Keeps the name after the last dot or plus: A.B+C shows as C, and A.B shows as B.
            get { return FullName.Substring(FullName.LastIndexOfAny(new[] { '.', '+' }) + 1); }
        }

        public override string ElementName { get { return FullName; } }
        public override string Signature { get { return Module.Name + "!" + FullName; } }

        public ICoverageViewClass ParentClass { get { return ParentClassElement; } }
        public IEnumerable<ICoverageViewClass> NestedClasses { get { return NestedList; } }
        public IEnumerable<ICoverageViewMethod> Methods { get { return MethodList; } }

        public IEnumerable<ICoverageViewDocument> Documents
        {
            // Covers only the files of the class's own methods; files used only by nested classes
            // are left out.
            get { return MethodList.SelectMany(m => m.DocumentList).Distinct(); }
        }

        internal override IEnumerable<CoverageViewMethod> OwnMethods()
        {
            // Own figures leave nested classes out; nested figures come from AllMethods instead.
            return MethodList;
        }

        internal override IEnumerable<CoverageViewMethod> AllMethods()
        {
            // Recurses through nested classes so that StatisticsNested covers the whole nesting.
            return MethodList.Concat(NestedList.SelectMany(c => c.AllMethods()));
        }

        /// <summary>
        /// The method of that name and signature, added when it is not there yet; get_ and set_
        /// methods join the property of their name.
        /// </summary>
        internal CoverageViewMethod GetMethod(string name, string methodSignature)
        {
            // Overloads are told apart by signature as well as by name.
            var method = MethodList.FirstOrDefault(m => m.Name == name && m.MethodSignature == methodSignature);
            if (method != null)
            {
                return method;
            }
            method = new CoverageViewMethod(this, name, methodSignature);
            MethodList.Add(method);
            // Accessors are matched by name prefix only, so get_X and set_X both land on property
            // X. The method also stays in MethodList, so the class still counts it.
            if (name.StartsWith("get_") || name.StartsWith("set_"))
            {
                string propertyName = name.Substring(4);
                var property = PropertyList.FirstOrDefault(p => p.Name == propertyName);
                if (property == null)
                {
                    property = new CoverageViewProperty(this, propertyName);
                    PropertyList.Add(property);
                }
                property.MethodList.Add(method);
                method.Property = property;
            }
            return method;
        }
    }

    public class CoverageViewProperty : CoverageViewElement, ICoverageViewProperty
    {
        internal CoverageViewProperty(CoverageViewClass cls, string name)
            : base(cls.View, cls)
        {
            Class = cls;
            Name = name;
            MethodList = new List<CoverageViewMethod>();
        }

        public string Name { get; private set; }
        internal CoverageViewClass Class { get; private set; }
        internal List<CoverageViewMethod> MethodList { get; private set; }

        public override CoverageViewElementType ElementType { get { return CoverageViewElementType.Property; } }
        public override string DisplayName { get { return Name; } }
        public override string ElementName { get { return Class.FullName + "." + Name; } }
        public override string Signature { get { return Class.Signature + "." + Name; } }

        /// <summary>
        /// A property is excluded when all its methods are.
        /// </summary>
        public override bool IsExcluded
        {
            // Unlike other elements, this ignores its own FilterExcluded and its parent; exclusion
            // follows only from its methods.
            get { return MethodList.All(m => m.IsExcluded); }
        }

        public IEnumerable<ICoverageViewMethod> Methods { get { return MethodList; } }

        internal override IEnumerable<CoverageViewMethod> AllMethods()
        {
            return MethodList;
        }
    }

    public class CoverageViewMethod : CoverageViewElement, ICoverageViewMethod
    {
        internal CoverageViewMethod(CoverageViewClass cls, string name, string methodSignature)
            : base(cls.View, cls)
        {
            Class = cls;
            Name = name;
            // A null signature is stored as an empty string.
            MethodSignature = methodSignature ?? string.Empty;
            SequencePointList = new List<CoverageViewPoint>();
            BranchPointList = new List<CoverageViewPoint>();
        }

        public string Name { get; private set; }
        public string MethodSignature { get; private set; }
        public int CyclomaticComplexity { get; internal set; }

        /// <summary>
        /// Excluded by the coverage file itself (for example by an attribute when it was recorded).
        /// </summary>
        internal bool ExcludedInFile { get; set; }

        internal CoverageViewClass Class { get; private set; }
        internal CoverageViewProperty Property { get; set; }
        internal List<CoverageViewPoint> SequencePointList { get; private set; }
        internal List<CoverageViewPoint> BranchPointList { get; private set; }

        public override CoverageViewElementType ElementType { get { return CoverageViewElementType.Method; } }
        public override string DisplayName { get { return Name; } }
        public override string ElementName { get { return FullName; } }
        public override string Signature { get { return Class.Signature + "." + Name + " " + MethodSignature; } }

        public string FullName { get { return Class.FullName + "." + Name; } }

        public int CoverageStartLine
        {
            get
            {
                // Hidden points are ignored; with no other points, the start line is 0.
                var lines = SequencePointList.Where(p => p.StartLine != CoverageViewPoint.HiddenLine).Select(p => p.StartLine).ToList();
                return lines.Count == 0 ? 0 : lines.Min();
            }
        }

        internal IEnumerable<CoverageViewDocument> DocumentList
        {
            get { return SequencePointList.Select(p => p.Doc).Distinct(); }
        }

        public IEnumerable<ICoverageViewDocument> Documents { get { return DocumentList; } }
        public IEnumerable<ICoverageViewInstrumentedPoint> SequencePoints { get { return SequencePointList; } }
        public IEnumerable<ICoverageViewInstrumentedPoint> BranchPoints { get { return BranchPointList; } }

        /// <summary>
        /// Visited when one of its sequence points was, or, without any, one of its branch points.
        /// </summary>
        internal bool IsVisited
        {
            get
            {
                // Sequence points decide whenever there are any, so a method with unvisited
                // sequence points stays unvisited even if a branch point was hit.
                return SequencePointList.Count > 0
                    ? SequencePointList.Any(p => p.VisitCount > 0)
                    : BranchPointList.Any(p => p.VisitCount > 0);
            }
        }

        /// <summary>
        /// How often the method was entered: the visits of its first sequence point.
        /// </summary>
        internal long EntryCount
        {
            // Takes the point first in list order; with no sequence points, the count is 0.
            get { return SequencePointList.Count == 0 ? 0 : SequencePointList[0].VisitCount; }
        }

        internal override IEnumerable<CoverageViewMethod> AllMethods()
        {
            // A method lists only itself, so its figures cover just its own points.
            return new[] { this };
        }
    }

    public class CoverageViewPoint : CoverageViewElement, ICoverageViewInstrumentedPoint
    {
        /// <summary>
        /// The line number compilers give to hidden sequence points.
        /// </summary>
        public const int HiddenLine = 0xFEEFEE;

        internal CoverageViewPoint(CoverageViewMethod method, bool isSequencePoint, CoverageViewDocument document)
            : base(method.View, method)
        {
            Method = method;
            IsSequencePoint = isSequencePoint;
            Doc = document;
        }

        public bool IsSequencePoint { get; private set; }
        public long VisitCount { get; internal set; }
        public int StartLine { get; internal set; }
        public int StartColumn { get; internal set; }
        public int EndLine { get; internal set; }
        public int EndColumn { get; internal set; }
        internal CoverageViewMethod Method { get; private set; }
        internal CoverageViewDocument Doc { get; private set; }

        public ICoverageViewDocument Document { get { return Doc; } }

        public override CoverageViewElementType ElementType { get { return CoverageViewElementType.InstrumentedPoint; } }

        public override string DisplayName
        {
            get
            {
                // Branches are numbered from 1 by their position in the method's branch list.
                return IsSequencePoint
                    ? "Line " + StartLine + ", column " + StartColumn
                    : "Branch " + (Method.BranchPointList.IndexOf(this) + 1);
            }
        }

        public override string ElementName { get { return Method.FullName; } }

        public override string Signature
        {
            get
            {
                // Branch signatures use the zero-based index while DisplayName counts from 1; both
                // shift if the order of the list changes.
                return IsSequencePoint
                    ? Method.Signature + "@" + StartLine + ":" + StartColumn + "-" + EndLine + ":" + EndColumn
                    : Method.Signature + "@branch" + Method.BranchPointList.IndexOf(this);
            }
        }

        internal override IEnumerable<CoverageViewMethod> AllMethods()
        {
            // A point owns no methods; Calculate is overridden so that the point counts itself.
            return Enumerable.Empty<CoverageViewMethod>();
        }

        protected override CoverageStatistics Calculate(bool nested)
        {
            // Counts this one point, whether or not it is excluded and whether nested or own
            // figures were asked for.
            return CoverageStatistics.For(this);
        }
    }
}
