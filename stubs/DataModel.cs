// Stand-in for the HostCoreServer API: the data model (nodes, values, paths, ranges, checks, action events).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.DataModelActions;

namespace torneTec.HostCoreServer
{
    public enum CheckResultCode { OK = 0, Ok = 0, Passed = 0, Change = 1, Warning = 2, Error = 3 }

    public enum CheckMode { None, Online, Explicit }

    public enum CheckContext { Default, OnActionEvent }

    public static class DataModelStrings
    {
        public const string ConfigParameters = "ConfigParameters";
        public const string PluginSection = "PluginParameters";
        public const string OuterPorts = "OuterPorts";
        public const string Functions = "Functions";
        public const string EFuseMaxRMSCurrent = "EFuseMaxRMSCurrent";
        public const string FIU_DropBusSignal = "DropBusSignal";
    }

    public interface IRange
    {
        bool Contains(object value);
    }

    public class ItemRange<T> : IRange
    {
        public ItemRange(params T[] items) : this((IEnumerable<T>)items) { }

        public ItemRange(IEnumerable<T> items) { Items = new List<T>(items); }

        public IList<T> Items { get; private set; }

        public bool Contains(object value)
        {
            return value != null && Items.Any(i => Equals(i, value) || string.Equals(Convert.ToString(i), Convert.ToString(value), StringComparison.OrdinalIgnoreCase));
        }

        public override string ToString() { return string.Join(", ", Items); }
    }

    public class MinMaxRange<T> : IRange where T : IComparable
    {
        private readonly bool includeMin, includeMax;

        public MinMaxRange(T min, T max, bool includeMin, bool includeMax)
        {
            Min = min; Max = max; this.includeMin = includeMin; this.includeMax = includeMax;
        }

        public T Min { get; private set; }
        public T Max { get; private set; }

        public bool Contains(object value)
        {
            T v;
            try { v = (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture); }
            catch (Exception) { return false; }
            int low = v.CompareTo(Min), high = v.CompareTo(Max);
            return (includeMin ? low >= 0 : low > 0) && (includeMax ? high <= 0 : high < 0);
        }

        public override string ToString() { return Min + " to " + Max; }
    }

    public interface IConsistentElement
    {
        string Name { get; }
        IConsistentNode Parent { get; }
    }

    public interface IWorkingElement : IConsistentElement { }

    public interface IConsistentElementAccess
    {
        void SetName(string name);
    }

    public interface IConsistentValueInternal
    {
        void SetValue(object value);
    }

    public interface IConsistentValue : IConsistentElement
    {
        object Value { get; set; }
        IRange Range { get; set; }
        bool ReadOnly { get; set; }
        bool Enabled { get; set; }
        string Unit { get; set; }
        CheckMode CheckMode { get; set; }
        ICollection<CheckBase> Checks { get; }
        void AddCheck(CheckBase check);
        CheckResultCode Check();
        event EventHandler<ActionEventArgs> ActionEvent;
    }

    public interface IWorkingValue : IConsistentValue, IWorkingElement { }

    public interface IConsistentNode : IConsistentElement, ICollection<IConsistentElement>
    {
        ICollection<string> Names { get; }
        IConsistentElement this[string path] { get; }
        IConsistentValue GetValue(string path);
        IConsistentNode GetNode(string path);
        bool TryGetValue(string path, out IConsistentValue value);
        bool TryGetNode(string path, out IConsistentNode node);
        bool Remove(string name);
    }

    public interface IWorkingNode : IConsistentNode, IWorkingElement
    {
        string GetPath(IWorkingNode root);
    }

    /// <summary>A value of the data model; every value is a working value whose parent is its node.</summary>
    public class ConsistentValue : IWorkingValue, IConsistentValueInternal, IConsistentElementAccess
    {
        private object value;
        private readonly List<CheckBase> checks = new List<CheckBase>();

        public ConsistentValue(string name, string unit, object value) : this(name, unit, true, true, value, null) { }

        public ConsistentValue(string name, string unit, object value, IRange range) : this(name, unit, true, true, value, range) { }

        public ConsistentValue(string name, string unit, bool visible, bool persistent, object value, IRange range)
        {
            Name = name; Unit = unit; Visible = visible; Persistent = persistent; Range = range; Enabled = true;
            SetValue(value);
        }

        public ConsistentValue(ConsistentValue other)
            : this(other.Name, other.Unit, other.Visible, other.Persistent, other.value, other.Range)
        {
            ReadOnly = other.ReadOnly; Enabled = other.Enabled; CheckMode = other.CheckMode;
        }

        public string Name { get; private set; }
        public IConsistentNode Parent { get; internal set; }
        public string Unit { get; set; }
        public bool Visible { get; private set; }
        public bool Persistent { get; private set; }
        public IRange Range { get; set; }
        public bool ReadOnly { get; set; }
        public bool Enabled { get; set; }
        public CheckMode CheckMode { get; set; }
        public ICollection<CheckBase> Checks { get { return checks; } }

        /// <summary>True while the host raises this value's ActionEvent.</summary>
        public bool InActionEvent { get; private set; }

        public object Value { get { return value; } set { SetValue(value); } }

        public event EventHandler<ActionEventArgs> ActionEvent;

        public void SetValue(object newValue)
        {
            value = newValue != null && newValue.GetType().IsEnum ? newValue.ToString() : newValue;
        }

        public void SetName(string name) { Name = name; }

        public void AddCheck(CheckBase check) { checks.Add(check); }

        public CheckResultCode Check()
        {
            var result = Range == null || Range.Contains(value) ? CheckResultCode.Ok : CheckResultCode.Error;
            foreach (var check in checks.ToList())
            {
                var code = check.Check(this);
                if (code > result) result = code;
            }
            return result;
        }

        /// <summary>Raises the ActionEvent with this value as sender, as the host does after a property grid edit.</summary>
        public void RaiseActionEvent()
        {
            InActionEvent = true;
            try { ActionEvent?.Invoke(this, new ActionEventArgs()); }
            finally { InActionEvent = false; }
        }
    }

    /// <summary>A node of the data model; every node is a working node.</summary>
    public class WorkingNode : IWorkingNode, IConsistentElementAccess
    {
        private readonly List<IConsistentElement> children = new List<IConsistentElement>();

        public WorkingNode(string name) { Name = name; }

        public string Name { get; private set; }
        public IConsistentNode Parent { get; internal set; }
        public int Count { get { return children.Count; } }
        public bool IsReadOnly { get { return false; } }
        public ICollection<string> Names { get { return children.Select(c => c.Name).ToList(); } }

        public void SetName(string name) { Name = name; }

        public IConsistentElement Find(string path)
        {
            IConsistentElement current = this;
            foreach (var part in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var node = current as WorkingNode;
                if (node == null) return null;
                current = node.children.FirstOrDefault(c => c.Name == part);
                if (current == null) return null;
            }
            return current;
        }

        public IConsistentElement this[string path]
        {
            get { var e = Find(path); if (e == null) throw new ArgumentException("No element at " + path); return e; }
        }

        public IConsistentValue GetValue(string path) { return Find(path) as IConsistentValue; }
        public IConsistentNode GetNode(string path) { return Find(path) as IConsistentNode; }
        public bool TryGetValue(string path, out IConsistentValue value) { value = GetValue(path); return value != null; }
        public bool TryGetNode(string path, out IConsistentNode node) { node = GetNode(path); return node != null; }

        /// <summary>Gets the node at the path, creating the missing nodes on the way.</summary>
        public WorkingNode GetOrCreateNode(string path)
        {
            var current = this;
            foreach (var part in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var next = current.GetNode(part) as WorkingNode;
                if (next == null) { next = new WorkingNode(part); current.Add(next); }
                current = next;
            }
            return current;
        }

        public string GetPath(IWorkingNode root)
        {
            var names = new List<string>();
            for (IConsistentElement e = this; e != null && e != root && e.Parent != null; e = e.Parent) names.Insert(0, e.Name);
            return string.Join("\\", names);
        }

        public void Add(IConsistentElement item)
        {
            Remove(item.Name);
            children.Add(item);
            if (item is WorkingNode n) n.Parent = this;
            if (item is ConsistentValue v) v.Parent = this;
        }

        public bool Remove(string name)
        {
            var existing = children.FirstOrDefault(c => c.Name == name);
            return existing != null && children.Remove(existing);
        }

        public bool Remove(IConsistentElement item) { return children.Remove(item); }
        public void Clear() { children.Clear(); }
        public bool Contains(IConsistentElement item) { return children.Contains(item); }
        public void CopyTo(IConsistentElement[] array, int index) { children.CopyTo(array, index); }
        public IEnumerator<IConsistentElement> GetEnumerator() { return children.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>A deep copy of this node, as the host keeps a saved block.</summary>
        public WorkingNode DeepCopy()
        {
            var copy = new WorkingNode(Name);
            foreach (var child in children)
            {
                if (child is WorkingNode n) copy.Add(n.DeepCopy());
                else if (child is ConsistentValue v) copy.Add(new ConsistentValue(v));
            }
            return copy;
        }
    }

    public class ConsistentNode : WorkingNode
    {
        public ConsistentNode(string name) : base(name) { }
    }

    /// <summary>Base of the checks attached to a value.</summary>
    public abstract class CheckBase
    {
        protected CheckBase(IConsistentElement toBeChecked, string[] references)
        {
            ToBeChecked = toBeChecked; References = references;
        }

        public IConsistentElement ToBeChecked { get; private set; }
        public string[] References { get; private set; }
        public ICoreMessage LastCheckMessage { get; set; }

        public abstract CheckResultCode Check(IWorkingElement element);
    }

    public static class DataModelHelper
    {
        public static CheckContext GetCheckContext(IConsistentElement element)
        {
            var value = element as ConsistentValue;
            return value != null && value.InActionEvent ? CheckContext.OnActionEvent : CheckContext.Default;
        }
    }

    public static class EnumOperator
    {
        public static T CreateEnumValue<T>(object value)
        {
            return (T)Enum.Parse(typeof(T), Convert.ToString(value), true);
        }

        public static ItemRange<string> GetStringItemRange<T>()
        {
            return new ItemRange<string>(Enum.GetNames(typeof(T)));
        }
    }
}

namespace torneTec.HostCoreServer.DataModelActions
{
    public enum ActionTarget { Default }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(ActionTarget target) { Target = target; }
        public ActionTarget Target { get; private set; }
    }

    public class ActionEventArgs : EventArgs { }
}
