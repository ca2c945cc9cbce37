/*
 * Drives a chat UI built on UIWidgets list views: one list shows the messages of a conversation
 * and another shows the conversations to pick from. Each list view keeps a full ObservableList and
 * copies it, filtered if a filter is set, into its visible DataSource whenever the full list
 * changes or the filter is replaced. Item views do not draw data themselves. They take a pooled
 * bubble or row component, reuse it while it fits the item, and return it to the pool when the
 * list caches the view. Bubbles size their background from the message's preferred text width;
 * rows handle selection and time formatting.
 */
using System;
using System.Linq;
using Evo.PlaySpace;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using EasyLayout;
using TMPro;

namespace EvoChat
{
    /// <summary>
    /// One chat message; Incoming picks the bubble style, and Height is stored for the
    /// custom-height list.
    /// </summary>
    public class EvoChatLine : IItemHeight
    {
        public bool Incoming;
        public string Message;
        public DateTime Time;
        public string PlayerID;
        public int PlayerAvatar;
        public int PlayerColor;

        public float Height { get; set; }
    }

    /// <summary>
    /// One conversation entry in the picker; Selected marks the highlighted row, and Message and
    /// Time hold the latest message, if there is one.
    /// </summary>
    public class EvoChatSelectLine : IItemHeight, IComparable<EvoChatSelectLine>
    {
        public bool Selected;
        public string FriendID;
        public string Username;
        public string Message;
        public DateTime Time;
        public int PlayerAvatar;
        public int PlayerColor;

        public float Height { get; set; }

        /// <summary>
        /// Sorts entries that have a message ahead of those without, newest first among them, and
        /// the rest by username; e.g. A with a message at 10:00, B with one at 11:00 and C with
        /// none sort as B, A, C.
        /// </summary>
        public int CompareTo(EvoChatSelectLine other)
        {
            bool msgFlag = !string.IsNullOrEmpty(Message);
            bool otherMsgFlag = !string.IsNullOrEmpty(other.Message);
            if (!msgFlag && !otherMsgFlag) //compare username if neither have message
            {
                return Username.CompareTo(other.Username);
            }
            if (msgFlag && !otherMsgFlag) // has message is less
            {
                return -1;
            }
            if (!msgFlag && otherMsgFlag)
            {
                return 1;
            }
            return -Time.CompareTo(other.Time); // otherwise compare newest time first
        }
    }

    public class EvoChatSelectView : ListViewCustomHeight<EvoChatSelectLineView, EvoChatSelectLine>
    {
        /// <summary>
        /// Holds every entry; DataSource only ever receives the filtered copy built by
        /// UpdateDataSource.
        /// </summary>
        ObservableList<EvoChatSelectLine> _fullDataSource;

        public ObservableList<EvoChatSelectLine> FullDataSource
        {
            get
            {
                return _fullDataSource;
            }
            set
            {
                // The change handler moves from the old list to the new one, so edits to a
                // replaced list no longer rebuild this view.
                if (_fullDataSource != null)
                    _fullDataSource.OnChange -= UpdateDataSource;
                _fullDataSource = value;
                if (_fullDataSource != null)
                    _fullDataSource.OnChange += UpdateDataSource;
                UpdateDataSource();
            }
        }

        Func<EvoChatSelectLine, bool> _filter;

        public Func<EvoChatSelectLine, bool> Filter
        {
            get { return _filter; }
            // Setting a filter rebuilds the list at once; a null filter shows every entry.
            set
            {
                _filter = value;
                UpdateDataSource();
            }
        }

        /// <summary>
        /// Rebuilds DataSource from scratch between BeginUpdate and EndUpdate so the clear and
        /// refill arrive as one batched change. Does nothing until a full list exists.
        /// </summary>
        void UpdateDataSource()
        {
            if (FullDataSource == null)
            {
                return;
            }

            DataSource.BeginUpdate();
            DataSource.Clear();

            if (_filter != null)
            {
                DataSource.AddRange(FullDataSource.Where(Filter));
            }
            else
            {
                DataSource.AddRange(FullDataSource);
            }

            DataSource.EndUpdate();
        }

        bool isStarted;

        /// <summary>
        /// Guarded so a second Start call does nothing. If no full list was assigned beforehand,
        /// the entries DataSource already holds become the full list and are shown again through
        /// the same filter path.
        /// </summary>
        public override void Start()
        {
            if (isStarted)
            {
                return;
            }

            isStarted = true;

            base.Start();

            if (_fullDataSource == null)
            {
                _fullDataSource = new ObservableList<EvoChatSelectLine>();
                _fullDataSource.AddRange(DataSource);
                _fullDataSource.OnChange += UpdateDataSource;
                UpdateDataSource();
            }
        }

        /// <summary>
        /// Only visible entries are cleared, so entries hidden by the filter keep their Selected
        /// flag. The rows are not redrawn here; EvoChatSelectItem.OnClick calls Resize afterwards.
        /// </summary>
        public void ClearSelected()
        {
            for (int i = 0; i < DataSource.Count; i++)
            {
                DataSource[i].Selected = false;
            }
        }
    }

    /// <summary>
    /// Same full-list and filter scheme as EvoChatSelectView, applied to chat messages.
    /// </summary>
    public class EvoChatView : ListViewCustomHeight<EvoChatLineView, EvoChatLine>
    {
        ObservableList<EvoChatLine> _fullDataSource;

        public ObservableList<EvoChatLine> FullDataSource
        {
            get
            {
                return _fullDataSource;
            }
            set
            {
                if (_fullDataSource != null)
                    _fullDataSource.OnChange -= UpdateDataSource;
                _fullDataSource = value;
                if (_fullDataSource != null)
                    _fullDataSource.OnChange += UpdateDataSource;
                UpdateDataSource();
            }
        }

        Func<EvoChatLine, bool> _filter;

        public Func<EvoChatLine, bool> Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                UpdateDataSource();
            }
        }

        void UpdateDataSource()
        {
            if (FullDataSource == null)
            {
                return;
            }

            DataSource.BeginUpdate();
            DataSource.Clear();

            if (_filter != null)
            {
                DataSource.AddRange(FullDataSource.Where(Filter));
            }
            else
            {
                DataSource.AddRange(FullDataSource);
            }

            DataSource.EndUpdate();
        }

        bool isStarted;

        public override void Start()
        {
            if (isStarted)
            {
                return;
            }

            isStarted = true;

            base.Start();

            if (_fullDataSource == null)
            {
                _fullDataSource = new ObservableList<EvoChatLine>();
                _fullDataSource.AddRange(DataSource);
                _fullDataSource.OnChange += UpdateDataSource;
                UpdateDataSource();
            }
        }
    }

    /// <summary>
    /// List item that holds either an incoming or an outgoing bubble taken from the template pools.
    /// </summary>
    public class EvoChatLineView : ListViewItem, IViewData<EvoChatLine>
    {
        [SerializeField] protected EvoChatLineIncoming IncomingTemplate;
        [SerializeField] protected EvoChatLineOutgoing OutgoingTemplate;

        public override Graphic[] GraphicsForeground => new Graphic[0];
        public override Graphic[] GraphicsBackground => new Graphic[0];
        public IEvoChatLineComponent CurrentComponent;
        
        private bool _incoming;

        /// <summary>
        /// The templates only serve as pool sources, so they are hidden and each item shows just
        /// its own instance.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            IncomingTemplate.gameObject.SetActive(false);
            OutgoingTemplate.gameObject.SetActive(false);
        }

        public void SetData(EvoChatLine item)
        {
            // A new bubble is taken only when none is held or the direction has changed; an item
            // reused for the same direction keeps its bubble and only gets new data.
            if (CurrentComponent == null || _incoming != item.Incoming)
            {
                MovedToCache();
                _incoming = item.Incoming;
                if (item.Incoming)
                {
                    CurrentComponent = IncomingTemplate.IInstance(transform);
                }
                else
                {
                    CurrentComponent = OutgoingTemplate.IInstance(transform);
                }
            }
            CurrentComponent.SetData(item);
        }

        public override void MovedToCache()
        {
            if (CurrentComponent != null)
            {
                // Bubbles of both kinds are returned under the incoming template's parent.
                CurrentComponent.Free(IncomingTemplate.transform.parent);
                CurrentComponent = null;
            }
        }
    }
    /// <summary>
    /// Picker row item; it takes one pooled EvoChatSelectItem and keeps it across data changes
    /// until the list caches the view.
    /// </summary>
    public class EvoChatSelectLineView : ListViewItem, IViewData<EvoChatSelectLine>
    {
        [SerializeField] protected EvoChatSelectItem Template;

        public override Graphic[] GraphicsForeground => new Graphic[0];
        public override Graphic[] GraphicsBackground => new Graphic[0];
        public IEvoChatSelectLineComponent CurrentComponent;

        protected override void Awake()
        {
            base.Awake();
            Template.gameObject.SetActive(false);
        }

        public void SetData(EvoChatSelectLine item)
        {
            if (CurrentComponent == null)
            {
                MovedToCache();
                CurrentComponent = Template.IInstance(transform);
            }
            CurrentComponent.SetData(item);
        }

        public override void MovedToCache()
        {
            if (CurrentComponent != null)
            {
                CurrentComponent.Free(Template.transform.parent);
                CurrentComponent = null;
            }
        }
    }

    /// <summary>
    /// Incoming message bubble, drawn from its own component pool.
    /// </summary>
    public class EvoChatLineIncoming : ComponentPool<EvoChatLineIncoming>, IEvoChatLineComponent
    {
        public PlayerAvatarManager AvatarManager;
        public TextMeshProUGUI Message;
        public ColorAvatar Avatar;
        public RectTransform Background;
        public EasyLayout.EasyLayout Layout;
        public float MaxWidth = 652f;
        public float MarginBuffer =21f;

        public IEvoChatLineComponent IInstance(Transform parent)
        {
            return Instance(parent);
        }

        public void SetData(EvoChatLine item)
        {
            Message.SetText(item.Message);

            Avatar.SetAvatar(AvatarManager.GetAvatarSprite(item.PlayerAvatar), AvatarManager.GetPrimaryColor(item.PlayerColor), AvatarManager.GetSecondaryColor(item.PlayerColor));
            
            // Bubble width is the preferred text width plus MarginBuffer, capped at MaxWidth. E.g.
            // text 300 wide gives 321 and stays centred, while text 700 wide gives 721, which is
            // cut to 652 and left-aligned; the height is left unchanged.
            var ideal = Message.GetPreferredValues();

            float idealWidth = ideal.x + MarginBuffer;
            bool clamped = idealWidth > MaxWidth;
            Background.sizeDelta = new Vector2(clamped? MaxWidth : idealWidth, Background.sizeDelta.y);
            Layout.RowAlign = clamped ? HorizontalAligns.Left : HorizontalAligns.Center;

        }

        void IEvoChatLineComponent.Free(Transform parent)
        {
            Free(parent);
        }
    }
    /// <summary>
    /// Outgoing bubble with its own pool; it uses the same width and alignment rule as
    /// EvoChatLineIncoming.
    /// </summary>
    public class EvoChatLineOutgoing : ComponentPool<EvoChatLineOutgoing>, IEvoChatLineComponent
    {
        public PlayerAvatarManager AvatarManager;
        public TextMeshProUGUI Message;
        public ColorAvatar Avatar;
        public RectTransform Background;
        public EasyLayout.EasyLayout Layout;
        public float MaxWidth = 652f;
        public float MarginBuffer =21f;

        public IEvoChatLineComponent IInstance(Transform parent)
        {
            return Instance(parent);
        }
        public void SetData(EvoChatLine item)
        {
            Message.SetText(item.Message);

            Avatar.SetAvatar(AvatarManager.GetAvatarSprite(item.PlayerAvatar), AvatarManager.GetPrimaryColor(item.PlayerColor), AvatarManager.GetSecondaryColor(item.PlayerColor));
            
            var ideal = Message.GetPreferredValues();

            float idealWidth = ideal.x + MarginBuffer;
            bool clamped = idealWidth > MaxWidth;
            Background.sizeDelta = new Vector2(clamped? MaxWidth : idealWidth, Background.sizeDelta.y);
            Layout.RowAlign = clamped ? HorizontalAligns.Left : HorizontalAligns.Center;
        }

        void IEvoChatLineComponent.Free(Transform parent)
        {
            Free(parent);
        }
    }

    /// <summary>
    /// Picker row showing the avatar, the name in the player's primary colour and, when there is
    /// one, the latest message with its time.
    /// </summary>
    public class EvoChatSelectItem : ComponentPool<EvoChatSelectItem>, IEvoChatSelectLineComponent
    {
        public PlayerAvatarManager AvatarManager;
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Message;
        public TextMeshProUGUI Time;
        public ColorAvatar Avatar;
        public Image Background;
        public EvoChatSelectView Parent;

        /// <summary>
        /// Kept so OnClick can change this row's entry directly.
        /// </summary>
        private EvoChatSelectLine _currentItem;

        public IEvoChatSelectLineComponent IInstance(Transform parent)
        {
            return Instance(parent);
        }

        public void SetData(EvoChatSelectLine item)
        {
            _currentItem = item;
            Avatar.SetAvatar(AvatarManager.GetAvatarSprite(item.PlayerAvatar), AvatarManager.GetPrimaryColor(item.PlayerColor), AvatarManager.GetSecondaryColor(item.PlayerColor));
            Name.text = item.Username;
            Name.color = AvatarManager.GetPrimaryColor(item.PlayerColor);
            if (!string.IsNullOrEmpty(item.Message))
            {
                Message.gameObject.SetActive(true);
                Time.gameObject.SetActive(true);
                Message.text = item.Message;
                Time.text = ParseTime(item.Time);
            }
            else
            {
                Message.gameObject.SetActive(false);
                Time.gameObject.SetActive(false);
            }

            // The background is the selection highlight.
            Background.enabled = item.Selected;
        }

        public void OnClick()
        {
            // Clicking the already selected row does nothing. Otherwise every visible entry is
            // cleared, this one is marked, and Parent.Resize is called, because the flags alone
            // change nothing on screen.
            if (!_currentItem.Selected)
            {
                Parent.ClearSelected();
                _currentItem.Selected = true;
                Parent.Resize();
            }
            
        }

        /// <summary>
        /// Formats by age: a time from today gives the short time, one less than 8 whole days
        /// before today's midnight gives the weekday name, and anything older gives the short date;
        /// e.g. a message 3 days back shows its weekday, and one 10 days back shows its date.
        /// </summary>
        private string ParseTime(DateTime time)
        {
            if (time.Year == DateTime.Now.Year && time.Month == DateTime.Now.Month && time.Day == DateTime.Now.Day)
            {
                return time.ToShortTimeString();
            }
            if (DateTime.Today.Subtract(time).Days < 8)
            {
                return time.DayOfWeek.ToString();
            }
            return time.ToShortDateString();
        }

        /// <summary>
        /// Explicit interface member that forwards to the pool's Free.
        /// </summary>
        void IEvoChatSelectLineComponent.Free(Transform parent)
        {
            Free(parent);
        }
    }
}
