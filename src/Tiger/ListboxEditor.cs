#region Using directives

using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

#endregion


namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger
{
	/// <summary>
	/// ListboxEditor is an base class for SIngleChoiceEditor,SingleChoiceDynamicEditor
	/// </summary>
	/// 
    public abstract class ListboxEditor : UITypeEditor
	{
		/// <summary>
		/// declares the listbox variable
		/// </summary>
		protected System.Windows.Forms.ListBox listBox;
		/// <summary>
		/// declares the editor service
		/// </summary>
		protected IWindowsFormsEditorService editorService;

		/// <summary>
		/// ListboxEditor  constructor
		/// </summary>
		/// 
		public ListboxEditor()
		{
			// creates the list box
			listBox = new ListBox();
			// register the selection event hadler with listbox
			listBox.Click += new EventHandler(listBox_ItemSelected); 

		}

		/// <summary>
		/// Sets the edit style to dropdown
		/// </summary>
		/// <param name="context">
		/// The System.ComponentModel.ITypeDescriptorContext .The instance of the object that's being manipulated.
		/// It provides the context of the edit operation.
		/// </param>
		/// <returns>
		/// Specifies realization about the capabilities of the editor for the GetEditStyle method
		/// </returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		/// <summary>
		/// Event handler for lsit box items  selection event
		/// </summary>
		/// <param name="sender">EventHandler object</param>
		/// <param name="e">Event arguments</param>
		private void listBox_ItemSelected( object  sender, EventArgs e) 
		{
			editorService.CloseDropDown();
		}
	}
}
