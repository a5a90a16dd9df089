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
	/// SingleChoiceEditor is the sub class of ListBoxEditor.
	/// This implementation provides all drop-down list selection support for this 
	/// RELION IED implementation
	/// </summary>
	public class SingleChoiceEditor : ListboxEditor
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
			EnumeratedValue oValue;
			string description = string.Empty;

			// clear the list
			listBox.Items.Clear();
			
			// get the editor service
			editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			
			//retrieve the enumerated values
			EnumeratedValuesAttribute enumValuesAttribute = (EnumeratedValuesAttribute)context.PropertyDescriptor.Attributes[typeof(EnumeratedValuesAttribute)];
			
			// add enumerate values to the drop-down list
			if(enumValuesAttribute != null)
			{
				foreach( object o in enumValuesAttribute.Values)
				{
					oValue = (EnumeratedValue)o;
					listBox.Items.Add(oValue.Description);
				}
			}
			// drop down the list
			editorService.DropDownControl(this.listBox);
			
			if(listBox.SelectedItem != null)
			{
				// return the selected value
				description = listBox.SelectedItem.ToString();
				foreach (object o in enumValuesAttribute.Values)
				{
					oValue = (EnumeratedValue)o;
					if(oValue.Description == description)
					{
						return oValue;
					}
				}
			}
			return base.EditValue(context, provider, value);
		}	
	}
}
