// Stands in for Telerik UI for ASP.NET AJAX (Telerik.Web.UI): RadButton, RadTextBox,
// RadDateTimePicker, RadComboBox and RadRadioButtonList as plain HTML form controls that keep
// their values across postbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    // The markup gives these by name or by number (ButtonType="4", RenderMode="2").
    public enum RadButtonType { LinkButton = 1, SkinnedButton = 4 }

    public enum RenderMode { Native = 2 }

    /// <summary>A submit button raising Click; with a NavigateUrl, a plain link to it.</summary>
    public class RadButton : Button
    {
        /// <summary>
        /// ButtonType and RenderMode are only stored and change nothing in the markup; in Telerik,
        /// ButtonType LinkButton draws the button as a link.
        /// </summary>
        public RadButtonType ButtonType { get; set; }
        public RenderMode RenderMode { get; set; }
        public string NavigateUrl { get; set; }
        /// <summary>
        /// Only stored: a click submits the form whatever its value, whereas Telerik's RadButton
        /// posts back only when AutoPostBack is true.
        /// </summary>
        public bool AutoPostBack { get; set; } = true;

        protected override void Render(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(NavigateUrl)) { base.Render(writer); return; }
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Href, ResolveUrl(NavigateUrl));
            if (!string.IsNullOrEmpty(ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, ToolTip);
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.WriteEncodedText(Text);
            writer.RenderEndTag();
        }
    }

    public enum InputMode { SingleLine, MultiLine }

    /// <summary>An input (a textarea in MultiLine mode); EmptyMessage is its placeholder.</summary>
    public class RadTextBox : WebControl, IPostBackDataHandler
    {
        public string Text { get => (string)ViewState["Text"] ?? ""; set => ViewState["Text"] = value; }
        public int MaxLength { get; set; }
        public string EmptyMessage { get; set; }
        public InputMode TextMode { get; set; }
        public int Rows { get; set; }

        protected override HtmlTextWriterTag TagKey => TextMode == InputMode.MultiLine ? HtmlTextWriterTag.Textarea : HtmlTextWriterTag.Input;

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (TextMode == InputMode.MultiLine) { if (Rows > 0) writer.AddAttribute(HtmlTextWriterAttribute.Rows, Rows.ToString()); }
            else { writer.AddAttribute(HtmlTextWriterAttribute.Type, "text"); writer.AddAttribute(HtmlTextWriterAttribute.Value, Text); }
            if (MaxLength > 0) writer.AddAttribute(HtmlTextWriterAttribute.Maxlength, MaxLength.ToString());
            if (!string.IsNullOrEmpty(EmptyMessage)) writer.AddAttribute("placeholder", EmptyMessage);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // the inner writer adds no indent: the browser drops only the newline that opens a textarea
            if (TextMode == InputMode.MultiLine) writer.InnerWriter.Write("\r\n" + HttpUtility.HtmlEncode(Text));
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted != null) Text = posted;
            // Always false, so the control raises no change event; Telerik's RadTextBox raises
            // TextChanged when the posted text differs.
            return false;
        }

        public void RaisePostDataChangedEvent() { }
    }

    /// <summary>An input type=datetime-local. SelectedDate reads within MinDate..MaxDate, as the
    /// picker moves a date outside its range to the nearest end.</summary>
    public class RadDateTimePicker : WebControl, IPostBackDataHandler
    {
        const string Iso = "yyyy-MM-ddTHH:mm:ss";

        [TypeConverter(typeof(DateConverter))]
        public DateTime MinDate { get => (DateTime?)ViewState["Min"] ?? new DateTime(1980, 1, 1); set => ViewState["Min"] = value; }
        [TypeConverter(typeof(DateConverter))]
        public DateTime MaxDate { get => (DateTime?)ViewState["Max"] ?? new DateTime(2099, 12, 31); set => ViewState["Max"] = value; }

        public DateTime? SelectedDate
        {
            get
            {
                DateTime? date = (DateTime?)ViewState["Date"];
                return date == null ? date : date < MinDate ? MinDate : date > MaxDate ? MaxDate : date;
            }
            set => ViewState["Date"] = value;
        }

        protected override HtmlTextWriterTag TagKey => HtmlTextWriterTag.Input;

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "datetime-local");
            writer.AddAttribute("step", "1");
            writer.AddAttribute("min", MinDate.ToString(Iso, CultureInfo.InvariantCulture));
            writer.AddAttribute("max", MaxDate.ToString(Iso, CultureInfo.InvariantCulture));
            writer.AddAttribute(HtmlTextWriterAttribute.Value, SelectedDate?.ToString(Iso, CultureInfo.InvariantCulture) ?? "");
            base.AddAttributesToRender(writer);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null) return false;
            DateTime date;
            SelectedDate = DateTime.TryParseExact(posted, new[] { Iso, "yyyy-MM-ddTHH:mm", "yyyy-MM-ddTHH:mm:ss.FFF" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : (DateTime?)null;
            // Always false, so no change event follows; Telerik's picker raises
            // SelectedDateChanged when the posted date differs.
            return false;
        }

        public void RaisePostDataChangedEvent() { }

        /// <summary>Lets Mono's page compiler write a date of the markup (MinDate="2017-01-01") as code.</summary>
        class DateConverter : DateTimeConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) =>
                destinationType == typeof(InstanceDescriptor)
                    ? new InstanceDescriptor(typeof(DateTime).GetConstructor(new[] { typeof(long) }), new object[] { ((DateTime)value).Ticks })
                    : base.ConvertTo(context, culture, value, destinationType);
        }
    }

    public class ControlItem
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public string ToolTip { get; set; }
    }

    public class RadComboBoxItem : ControlItem
    {
        public RadComboBoxItem() { }
        public RadComboBoxItem(string text, string value) { Text = text; Value = value; }
    }

    public class ButtonListItem : ControlItem { }

    /// <summary>Items and the selected index of a list control, kept in view state; the form posts
    /// the index of the chosen item.</summary>
    public abstract class ItemListControl<TItem> : WebControl, IPostBackDataHandler where TItem : ControlItem, new()
    {
        public List<TItem> Items { get; } = new List<TItem>();
        public int SelectedIndex { get; set; } = -1;
        public string SelectedValue => SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex].Value : "";
        public bool AutoPostBack { get; set; }

        protected string PostBackScript => AutoPostBack ? Page.ClientScript.GetPostBackEventReference(this, "") : null;

        protected override object SaveViewState() =>
            new object[] { base.SaveViewState(), Items.Select(i => (object)new[] { i.Text, i.Value, i.ToolTip }).ToArray(), SelectedIndex };

        protected override void LoadViewState(object savedState)
        {
            object[] state = (object[])savedState;
            base.LoadViewState(state[0]);
            Items.Clear();
            foreach (string[] item in (object[])state[1]) Items.Add(new TItem { Text = item[0], Value = item[1], ToolTip = item[2] });
            SelectedIndex = (int)state[2];
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            int index;
            if (!int.TryParse(postCollection[postDataKey], out index) || index < 0 || index >= Items.Count || index == SelectedIndex) return false;
            SelectedIndex = index;
            return true;
        }

        public virtual void RaisePostDataChangedEvent() { }
    }

    public enum RadComboBoxDropDownAutoWidth { Disabled, Enabled }

    public class RadComboBoxSelectedIndexChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds only the new text and value; Telerik's arguments also give OldText and OldValue.
        /// </summary>
        public RadComboBoxSelectedIndexChangedEventArgs(string text, string value) { Text = text; Value = value; }
        public string Text { get; }
        public string Value { get; }
    }

    public delegate void RadComboBoxSelectedIndexChangedEventHandler(object sender, RadComboBoxSelectedIndexChangedEventArgs e);

    /// <summary>A select. DataBind raises DataBinding, then fills the items from DataSource.</summary>
    public class RadComboBox : ItemListControl<RadComboBoxItem>
    {
        public object DataSource { get; set; }
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        /// <summary>
        /// Only stored, so the select's width does not follow it, unlike Telerik, where Enabled
        /// widens the drop-down to fit its longest item.
        /// </summary>
        public RadComboBoxDropDownAutoWidth DropDownAutoWidth { get; set; }
        public event RadComboBoxSelectedIndexChangedEventHandler SelectedIndexChanged;

        protected override HtmlTextWriterTag TagKey => HtmlTextWriterTag.Select;

        protected override void OnDataBinding(EventArgs e)
        {
            base.OnDataBinding(e);
            if (!(DataSource is IEnumerable source)) return;
            Items.Clear();
            SelectedIndex = -1;
            foreach (object row in source) Items.Add(new RadComboBoxItem(Field(row, DataTextField), Field(row, DataValueField)));
        }

        static string Field(object row, string field) =>
            Convert.ToString(string.IsNullOrEmpty(field) ? row : DataBinder.Eval(row, field), CultureInfo.CurrentCulture);

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (AutoPostBack) writer.AddAttribute(HtmlTextWriterAttribute.Onchange, PostBackScript);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (SelectedIndex < 0 && Items.Count > 0) writer.Write("<option value=\"-1\" selected=\"selected\"></option>");
            for (int i = 0; i < Items.Count; i++)
                writer.Write("<option value=\"" + i + "\"" + (i == SelectedIndex ? " selected=\"selected\"" : "") + ">"
                    + HttpUtility.HtmlEncode(Items[i].Text) + "</option>");
        }

        public override void RaisePostDataChangedEvent() =>
            SelectedIndexChanged?.Invoke(this, new RadComboBoxSelectedIndexChangedEventArgs(Items[SelectedIndex].Text, SelectedValue));
    }

    /// <summary>One radio input per item.</summary>
    public class RadRadioButtonList : ItemListControl<ButtonListItem>
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                string id = ClientID + "_" + i;
                writer.Write("<input type=\"radio\" name=\"" + UniqueID + "\" id=\"" + id + "\" value=\"" + i + "\""
                    + (i == SelectedIndex ? " checked=\"checked\"" : "")
                    + (string.IsNullOrEmpty(Items[i].ToolTip) ? "" : " title=\"" + HttpUtility.HtmlAttributeEncode(Items[i].ToolTip) + "\"")
                    + (AutoPostBack ? " onclick=\"" + HttpUtility.HtmlAttributeEncode(PostBackScript) + "\"" : "") + " />");
                writer.Write("<label for=\"" + id + "\">" + HttpUtility.HtmlEncode(Items[i].Text) + "</label><br />");
            }
        }
    }
}
