// Stand-in for New UI Widgets (UIWidgets): observable lists and list views that make one item view per data item
// (a copy of DefaultItem beside it) and give it its data; no layout is computed.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UIWidgets
{
    public interface IItemHeight
    {
        float Height { get; set; }
    }

    public interface IViewData<T>
    {
        void SetData(T item);
    }

    // A list that raises OnChange after each change, or once at EndUpdate for changes made between Begin/EndUpdate.
    public class ObservableList<T> : IEnumerable<T>
    {
        /// <summary>
        /// A plain List&lt;T&gt; wrapper with only these members, unlike UIWidgets' ObservableList,
        /// which implements IList&lt;T&gt;.
        /// </summary>
        private readonly List<T> _items = new List<T>();
        private int _updating;
        private bool _changed;

        public event Action OnChange;

        private void Changed()
        {
            if (_updating > 0) { _changed = true; return; }
            _changed = false;
            OnChange?.Invoke();
        }

        public void BeginUpdate() => _updating++;
        public void EndUpdate()
        {
            if (_updating > 0 && --_updating == 0 && _changed) Changed();
        }

        public T this[int index] => _items[index];
        public int Count => _items.Count;
        public void Add(T item) { _items.Add(item); Changed(); }
        public void AddRange(IEnumerable<T> items) { _items.AddRange(items); Changed(); }
        public void Clear() { _items.Clear(); Changed(); }
        public void Sort() { _items.Sort(); Changed(); }
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ListViewItem : MonoBehaviour
    {
        public int Index = -1;
        public virtual Graphic[] GraphicsForeground => new Graphic[0];
        public virtual Graphic[] GraphicsBackground => new Graphic[0];
        protected virtual void Awake() { }
        public virtual void MovedToCache() { }
    }

    public class ListViewEvent : UnityEngine.Events.UnityEvent<int, string> { }

    // A list of strings: each added string gets a copy of DefaultItem beside it (named after it and its index: Game0, Game1 ...);
    // a click on one selects it (OnSelectString).
    public class ListView : MonoBehaviour
    {
        private readonly List<string> _strings = new List<string>();

        public ListViewStringComponent DefaultItem;
        public ListViewEvent OnSelectString = new ListViewEvent();

        public int Add(string item)
        {
            _strings.Add(item);
            ListViewStringComponent view = Instantiate(DefaultItem, DefaultItem.transform.parent);
            view.gameObject.SetActive(true);
            view.Index = _strings.Count - 1;
            view.name = DefaultItem.name + view.Index;
            view.Owner = this;
            view.Text.text = item;
            return view.Index;
        }

        public void Select(int index) => OnSelectString.Invoke(index, _strings[index]);
    }

    public class ListViewStringComponent : ListViewItem, UnityEngine.EventSystems.IPointerClickHandler
    {
        public Text Text;
        internal ListView Owner;

        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) => Owner.Select(Index);
    }

    public class ListViewCustom<TComponent, TItem> : MonoBehaviour where TComponent : ListViewItem
    {
        private ObservableList<TItem> _dataSource;
        private readonly List<TComponent> _views = new List<TComponent>();

        public TComponent DefaultItem;
        public ScrollRect ScrollRect;

        public ObservableList<TItem> DataSource
        {
            get
            {
                if (_dataSource == null) DataSource = new ObservableList<TItem>();
                return _dataSource;
            }
            set
            {
                if (_dataSource != null) _dataSource.OnChange -= UpdateItems;
                _dataSource = value;
                if (_dataSource != null) _dataSource.OnChange += UpdateItems;
                UpdateItems();
            }
        }

        public virtual void Start()
        {
            if (DefaultItem != null) DefaultItem.gameObject.SetActive(false);
            UpdateItems();
        }

        public virtual void Resize() => UpdateItems();

        /// <summary>
        /// Makes and keeps one active view for every data item, unlike UIWidgets, which with
        /// virtualization makes only the views visible in its ScrollRect and reuses them while
        /// scrolling.
        /// </summary>
        public virtual void UpdateItems()
        {
            if (DefaultItem == null || _dataSource == null) return;
            for (int i = 0; i < _dataSource.Count; i++)
            {
                if (i == _views.Count) _views.Add(Instantiate(DefaultItem, DefaultItem.transform.parent));
                TComponent view = _views[i];
                view.gameObject.SetActive(true);
                view.Index = i;
                (view as IViewData<TItem>)?.SetData(_dataSource[i]);
            }
            for (int i = _dataSource.Count; i < _views.Count; i++)
            {
                if (_views[i].Index < 0) continue;
                _views[i].MovedToCache();
                _views[i].Index = -1;
                _views[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// IItemHeight's Height is never read here, whereas UIWidgets uses each item's height to size
    /// and place it.
    /// </summary>
    public class ListViewCustomHeight<TComponent, TItem> : ListViewCustom<TComponent, TItem>
        where TComponent : ListViewItem where TItem : IItemHeight
    {
    }

    // A pooled component: Instance takes a free copy of this template (or makes one) under a parent; Free returns it.
    public class ComponentPool<T> : MonoBehaviour where T : ComponentPool<T>
    {
        private readonly Stack<T> _free = new Stack<T>();
        private T _template;

        public T Instance(Transform parent)
        {
            T item = _free.Count > 0 ? _free.Pop() : Instantiate((T)this);
            item._template = (T)this;
            item.transform.SetParent(parent, false);
            item.gameObject.SetActive(true);
            return item;
        }

        public void Free(Transform parent)
        {
            gameObject.SetActive(false);
            transform.SetParent(parent, false);
            if (_template != null) _template._free.Push((T)this);
        }
    }
}
