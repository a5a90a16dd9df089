#region Using directives
using DRAVEVIO.PCM.Data;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

#endregion


namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger
{
	/// <summary>
	/// SingleChoiceDynamicEditor sub class that inherits from ListBoxEditor
	/// This implementation provides all drop-down list selection support for this 
	/// RELION IED implementation
	/// </summary>
	/// 
    public class SingleChoiceDynamicEditor : ListboxEditor
	{
		/// <summary>
		/// Method that used to edit the property
		/// </summary>
		/// <param name="context">type discriptor context</param>
		/// <param name="provider">root designer service provider</param>
		/// <param name="value">A value of current instance.</param>
		/// <returns>
		/// Object that has an edit value for property
		/// </returns>
		public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
		{
			// clear the list
			listBox.Items.Clear();

			// add an empty item to the list
			listBox.Items.Add("");

			Attribute dynValuesAttribute ;

			// get the editor service
			editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			
			//retrieve the dynamic enumerated values
			dynValuesAttribute = (DynamicEnumeratedValuesAttribute)context.PropertyDescriptor.Attributes[typeof(DynamicEnumeratedValuesAttribute)];
			
			// add enumerate values to the drop-down list
			if (dynValuesAttribute != null)
			{
                IDataStructureObject o = ((PropertyBag)context.Instance).Owner;
				listBox.Items.AddRange( ((DynamicEnumeratedValuesAttribute)(dynValuesAttribute)).GetValues(o)); 
			}
			
			// drop down the list.
			editorService.DropDownControl(this.listBox);
			
			if (listBox.SelectedItem != null)
			{
				// return the selected item 
				return listBox.SelectedItem.ToString();
			}
			return base.EditValue(context, provider, value);
		}	
	}
}
