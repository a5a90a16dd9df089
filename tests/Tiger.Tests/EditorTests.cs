/*
 * Runs the property-grid editors outside a real grid by handing them a Picker that is both the
 * descriptor context and the drop-down service. Bag builds a property bag over a data structure
 * object with one fixed list of choices and one list taken from another property by name. Edit
 * runs an editor on one property, records what the drop-down showed and returns the edited value.
 * Picker plays the user by selecting an index, and with -1 nothing is selected, so the editor must
 * hand back the old value. The converter and the inner-error join are checked with direct calls.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;
using Xunit;

namespace Tiger.Tests
{
    /// <summary>The property-grid editors, the converter and the joined inner errors.</summary>
    public class EditorTests
    {
        /// <summary>
        /// Shared instances, so the tests can check that an editor returns the very object chosen
        /// rather than an equal copy.
        /// </summary>
        static readonly EnumeratedValue[] Terminologies = { new EnumeratedValue("IEC", "IEC symbols"), new EnumeratedValue("ANSI", "ANSI symbols") };

        // A property bag over a data structure object with one fixed-choice and one dynamic-choice property.
        static PropertyBag Bag()
        {
            // Terminology takes its choices from the attribute directly, while SelectedRevision
            // names the Revisions property, whose array order (4.0, then 1.0) becomes the
            // drop-down order.
            var dso = new DataStructureObject(DataStructureObjectType.IED);
            dso.CreatePropertySpec(new PropertySpec("Terminology", typeof(EnumeratedValue)) { Attributes = new Attribute[] { new EnumeratedValuesAttribute(Terminologies) } });
            dso.SetPropertyValue("Revisions", new[] { "4.0", "1.0" });
            dso.CreatePropertySpec(new PropertySpec("SelectedRevision", typeof(string)) { Attributes = new Attribute[] { new DynamicEnumeratedValuesAttribute("Revisions") } });
            return new PropertyBag(dso);
        }

        /// <summary>The grid's side of an edit: shows the drop-down and picks the item at an index (-1: none).</summary>
        class Picker : ITypeDescriptorContext, IWindowsFormsEditorService
        {
            /// <summary>
            /// Index written to the list box's SelectedIndex when the editor shows it.
            /// </summary>
            readonly int pick;

            public Picker(PropertyBag bag, string property, int pick)
            {
                Instance = bag;
                // Looked up by name on the bag's type descriptor; an unknown name gives null.
                PropertyDescriptor = TypeDescriptor.GetProperties(bag)[property];
                this.pick = pick;
            }

            public object[] Shown { get; private set; }

            public object Instance { get; }

            public PropertyDescriptor PropertyDescriptor { get; }

            public IContainer Container => null;

            /// <summary>
            /// The editor passes its list box here; the items are captured before selecting, and an
            /// index of -1 leaves nothing selected.
            /// </summary>
            public void DropDownControl(Control control)
            {
                var list = (ListBox)control;
                Shown = list.Items.Cast<object>().ToArray();
                list.SelectedIndex = pick;
            }

            public void CloseDropDown()
            {
            }

            public DialogResult ShowDialog(Form dialog) => DialogResult.Cancel;

            /// <summary>
            /// Only the drop-down service is offered; any other request gets null.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(IWindowsFormsEditorService) ? this : null;

            /// <summary>
            /// Returning true lets the editor go ahead with the change.
            /// </summary>
            public bool OnComponentChanging() => true;

            public void OnComponentChanged()
            {
            }
        }

        static object Edit(UITypeEditor editor, string property, int pick, object old, out object[] shown)
        {
            // A fresh bag on each call keeps edits from carrying over; the picker serves as both
            // the context and the service provider.
            var picker = new Picker(Bag(), property, pick);
            object result = editor.EditValue(picker, picker, old);
            shown = picker.Shown;
            return result;
        }

        [Fact]
        public void SingleChoiceEditorReturnsTheChosenEnumeratedValue()
        {
            // Index 1 returns the same ANSI instance, and the drop-down lists descriptions, not
            // codes.
            Assert.Same(Terminologies[1], Edit(new SingleChoiceEditor(), "Terminology", 1, Terminologies[0], out object[] shown));
            Assert.Equal(new object[] { "IEC symbols", "ANSI symbols" }, shown);
            // With no selection the old value comes back.
            Assert.Same(Terminologies[0], Edit(new SingleChoiceEditor(), "Terminology", -1, Terminologies[0], out _));
        }

        [Fact]
        public void SingleChoiceDynamicEditorOffersTheOwnersValuesAfterAnEmptyItem()
        {
            // The list starts with an empty item, so index 2 is the second revision, 1.0.
            Assert.Equal("1.0", Edit(new SingleChoiceDynamicEditor(), "SelectedRevision", 2, "4.0", out object[] shown));
            Assert.Equal(new object[] { "", "4.0", "1.0" }, shown);
            Assert.Equal("4.0", Edit(new SingleChoiceDynamicEditor(), "SelectedRevision", -1, "4.0", out _));
        }

        [Fact]
        public void ConverterShowsTheDescription()
        {
            var converter = new SingleChoiceConverter();
            Assert.Equal("ANSI symbols", converter.ConvertTo(null, CultureInfo.InvariantCulture, Terminologies[1], typeof(string)));
            // A value that is not an EnumeratedValue falls back to its plain string form.
            Assert.Equal("5", converter.ConvertTo(null, CultureInfo.InvariantCulture, 5, typeof(string)));
        }

        [Fact]
        public void InnerErrorsAreJoinedSkippingEmptyMessages()
        {
            var error = new Exception("outer", new Exception("", new Exception("middle", new Exception("inner"))));
            // Exact strings, newlines included: one chain has an empty second message, the other
            // starts with an empty message.
            Assert.Equal("outer\n\nmiddle\ninner", Helper.GetInnerErrors(error));
            Assert.Equal("inner\n", Helper.GetInnerErrors(new Exception("", new Exception("inner"))));
        }
    }
}
