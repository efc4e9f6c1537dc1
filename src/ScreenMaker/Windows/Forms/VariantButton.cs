/*
 * Button that adds a step to a bound number on each click, or subtracts it, depending on
 * Behaviour. The value and the step come from the DataBindings named Value and StepRate. The
 * current item of each may be a RapidDataObject or an ApplicationVariable, told apart by runtime
 * type name, and one of four helpers does the arithmetic for the pair found. Without a StepRate
 * binding, the control's own StepRate property is the step. BeforeChange and AfterChange are
 * raised around each click, and any exception is shown in a message box owned by the services
 * passed to Install.
 */
using System.Security;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.ScreenMaker.Base;

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms

{
	/// <summary>
	/// Summary description for VariantButtons.
	/// </summary>
	public class VariantButton: Tps.Windows.Forms.Button, IScreenSetup
	{
		public event EventHandler BeforeChange;
		public event EventHandler AfterChange;
#region variable declarations

		TpsResourceManager _tpsRM = new TpsResourceManager ();
		ControlBehaviour controlBehaviour; 
		double buttonValue; 
		double stepRate; 
		/// <summary>
		/// These four fields hold the objects found on the last click; each click overwrites only
		/// the two it uses.
		/// </summary>
		private RapidDataObject stepDataObj;
		private RapidDataObject valueDataObj;
		private DRAVEVIO.Robotics.ScreenMaker.Base.ApplicationVariable stepDataObjApp;
		private DRAVEVIO.Robotics.ScreenMaker.Base.ApplicationVariable valueDataObjApp;
		private System.Drawing.Color transparentColor;
		private Bitmap bmp;
		private ScreenServices _services;

		#endregion	variable declarations

		public VariantButton()
		{
			// Setting Behaviour here also loads the image and its transparent color.
			Behaviour = ControlBehaviour.Increment;
			buttonValue = 0;
			stepRate = 0;
		}

		public enum ControlBehaviour
		{
			Increment,
			Decrement
		}
		public ControlBehaviour Behaviour
		{
			get
			{
				return controlBehaviour;
			}
			set
			{
				controlBehaviour = value; 
				if (controlBehaviour == ControlBehaviour.Increment)
				{
					// The top-left pixel of the image becomes the transparent color used by
					// OnPaint; the temporary bitmap exists only to read that pixel and is disposed
					// below.
					this.Image = ControlsResource.Increment;
					bmp = new Bitmap(Image);
					transparentColor = bmp.GetPixel (0,0);
				}
				else  
				{
					this.Image = ControlsResource.Decrement;
					bmp = new Bitmap(Image);
					transparentColor = bmp.GetPixel (0,0);
				}
				bmp.Dispose();
				// Repaints so the new image appears at once.
				this.Refresh();

				
			}
		}

		
		
		public double Value
		{
			get
			{
				return buttonValue;
			}
			set
			{
				buttonValue = value; 
			}
		}
		public double StepRate
		{
			get
			{
				return stepRate;
			}
			set
			{
				stepRate = value;
			}
		}

		protected virtual void OnBeforeChange(EventArgs e)
		{
			if (this.BeforeChange != null)
			{
				this.BeforeChange(this, e);
			}
		}

		protected virtual void OnAfterChange(EventArgs e)
		{
			if (this.AfterChange != null)
			{
				this.AfterChange (this,e);
			}
		}
		private System.ComponentModel.IContainer components = null;

		#region Disposable Pattern Implementation

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#endregion Disposable Pattern Implementation
		#region Designer generated code

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		}
		#endregion
		protected override void OnClick(EventArgs e)
		{
			try 	
			{
			base.OnClick (e);


			Binding stepDataObjBinding = this.DataBindings ["StepRate"];							
			Binding valueDataObjBinding = this.DataBindings ["Value"];
			EventArgs arg = new EventArgs();
			// BeforeChange is raised on every click, even when no binding leads to a change.
			OnBeforeChange (arg);
			if (stepDataObjBinding != null && valueDataObjBinding != null) 
			{
				// Nothing changes unless both bindings have a current item.
				if (valueDataObjBinding.BindingManagerBase.Position != -1 && stepDataObjBinding.BindingManagerBase.Position != -1) 
				{
					// Type names are compared exactly. A subclass such as ArrayItemDataObject
					// passes only this first test, which merely excludes ApplicationVariable.
					if (stepDataObjBinding.BindingManagerBase.Current.GetType ().Name.Equals ("ApplicationVariable", System.StringComparison.InvariantCulture) == false && valueDataObjBinding.BindingManagerBase.Current.GetType ().Name.Equals ("ApplicationVariable", System.StringComparison.InvariantCulture) == false) 
					{	
						stepDataObj = stepDataObjBinding.BindingManagerBase.Current as RapidDataObject;
						valueDataObj = valueDataObjBinding.BindingManagerBase.Current as RapidDataObject; 
						RapidChange ();
					}
					else  if (stepDataObjBinding.BindingManagerBase.Current.GetType ().Name.Equals ("ApplicationVariable", System.StringComparison.InvariantCulture) && valueDataObjBinding.BindingManagerBase.Current.GetType ().Name.Equals ("RapidDataObject", System.StringComparison.InvariantCulture)) 
					{	
						stepDataObjApp = stepDataObjBinding.BindingManagerBase.Current as ApplicationVariable;
						valueDataObj = valueDataObjBinding.BindingManagerBase.Current as RapidDataObject; 
						AppRapidChange ();
					}
					else  if (stepDataObjBinding.BindingManagerBase.Current.GetType ().Name.Equals ("RapidDataObject", System.StringComparison.InvariantCulture) && valueDataObjBinding.BindingManagerBase.Current.GetType ().Name.Equals ("ApplicationVariable", System.StringComparison.InvariantCulture)) 
					{	
						stepDataObj = stepDataObjBinding.BindingManagerBase.Current as RapidDataObject;
						valueDataObjApp = valueDataObjBinding.BindingManagerBase.Current as ApplicationVariable; 
						RapidAppChange ();
					}
					else  
					{	
						// Reached for every other mix; an item that is not an ApplicationVariable
						// becomes null here, and AppChange then does nothing.
						stepDataObjApp = stepDataObjBinding.BindingManagerBase.Current as ApplicationVariable;
						valueDataObjApp = valueDataObjBinding.BindingManagerBase.Current as ApplicationVariable; 
						AppChange ();
					}
				}
			} 

				else if (stepDataObjBinding == null && valueDataObjBinding != null)
				{
					if (valueDataObjBinding.BindingManagerBase.Position != -1)
					{
						if (valueDataObjBinding.BindingManagerBase.Current.GetType ().Name.Equals ("ApplicationVariable", System.StringComparison.InvariantCulture))
						{
							valueDataObjApp = valueDataObjBinding.BindingManagerBase.Current as ApplicationVariable; 
							if (valueDataObjApp != null) 
							{
								// Both texts must parse as double; otherwise the value is left
								// unchanged.
								if (CheckLimits (valueDataObjApp.Value.ToString(),StepRate.ToString()))
								{
									double result = double.Parse  (valueDataObjApp.Value.ToString());
									if (controlBehaviour == ControlBehaviour.Increment) 
									{
										double sum =  result + (StepRate);
										// The result is written back as text in the current
										// culture's number format.
										valueDataObjApp.Value = sum.ToString();
									}
									else  
									{
										double sum =  result - (StepRate); 
										valueDataObjApp.Value = sum.ToString();
									}
								}

							}
						}
						else if (valueDataObjBinding.BindingManagerBase.Current.GetType ().Name.Equals ("RapidDataObject", System.StringComparison.InvariantCulture))
						{

							valueDataObj = valueDataObjBinding.BindingManagerBase.Current as RapidDataObject; 
							if (valueDataObj != null) 
							{
								if (CheckLimits (valueDataObj.Value.ToString(),StepRate.ToString()))
								{
									double result = double.Parse  (valueDataObj.Value.ToString());
									if (controlBehaviour == ControlBehaviour.Increment) 
									{
										double sum =  result + (StepRate);
										valueDataObj.Value = sum.ToString();
									}
									else  
									{
										double sum =  result - (StepRate); 
										valueDataObj.Value = sum.ToString();
									}
								}
							}



						}
					} 
				}
				else 
				{
					//Break - Binding is not to rapid data. Could be to another type of binding. 

				}
				// AfterChange is raised on every path that did not throw.
				OnAfterChange(arg);
			}
			catch (Exception ex)
			{
				// Any exception, including one from a BeforeChange handler, is shown as text
				// instead of propagating.
				Tps.Windows.Forms.GTPUMessageBox.Show(_services.RealParent, null, ex.ToString());
			}
		}

		
		protected override void OnPaint (PaintEventArgs e)
		{
			// The whole control is cleared to BackColor; the image is drawn at its own size from
			// the top-left corner.
			e.Graphics.Clear (this.BackColor);
			if (Image != null)
			{
				ImageAttributes attr = new ImageAttributes();
				// Equal low and high keys: only pixels exactly matching the top-left color are
				// left undrawn.
				attr.SetColorKey (transparentColor, transparentColor);

				Rectangle destRect = new Rectangle (0, 0, Image.Width, Image.Height);

				e.Graphics.DrawImage (Image, destRect, 
					0,0,Image.Width,Image.Height,
					System.Drawing.GraphicsUnit.Pixel,attr);
				attr.Dispose();
			}
		}
		/// <summary>
		/// Returns true only when both strings parse as double; no range is checked.
		/// </summary>
		private bool CheckLimits (string obj1, string obj2)
		{

			try 
			{
				double.Parse (obj1);
				double.Parse (obj2);
				return true;
			} 
			catch (Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Step from RAPID data, value in an ApplicationVariable; RapidChange, AppRapidChange and
		/// AppChange differ only in which objects they read and write.
		/// </summary>
		private void RapidAppChange ()
		{
			if (this.stepDataObj != null && this.valueDataObjApp != null) 
			{
				if (CheckLimits (stepDataObj.Value.ToString(), valueDataObjApp.Value.ToString()))
				{
					double stepValue = double.Parse (stepDataObj.Value.ToString());
					double result = double.Parse  (valueDataObjApp.Value.ToString());
					// Example: value 5 with step 2 gives 7 for Increment and 3 for Decrement.
					if (controlBehaviour == ControlBehaviour.Increment) 
					{
						double sum =  result + (stepValue);
						valueDataObjApp.Value = sum.ToString();
					}
					else  
					{
						double sum =  result - (stepValue); 
						valueDataObjApp.Value = sum.ToString();
					}
				}
			}		
		}
		private void AppRapidChange ()
		{
			if (this.stepDataObjApp != null && this.valueDataObj != null) 
			{
				if (CheckLimits (stepDataObjApp.Value.ToString(), valueDataObj.Value.ToString()))
				{
					double stepValue = double.Parse (stepDataObjApp.Value.ToString());
					double result = double.Parse  (valueDataObj.Value.ToString());
					if (controlBehaviour == ControlBehaviour.Increment) 
					{
						double sum =  result + (stepValue);
						valueDataObj.Value = sum.ToString();
					}
					else  
					{
						double sum =  result - (stepValue); 
						valueDataObj.Value = sum.ToString();
					}
				}

			}
		}
		private void AppChange ()
		{
			if (this.stepDataObjApp != null && this.valueDataObjApp != null) 
			{
				if (CheckLimits (stepDataObjApp.Value.ToString(), valueDataObjApp.Value.ToString()))
				{
					double stepValue = double.Parse (stepDataObjApp.Value.ToString());
					double result = double.Parse  (valueDataObjApp.Value.ToString());
					if (controlBehaviour == ControlBehaviour.Increment) 
					{
						double sum =  result + (stepValue);
						valueDataObjApp.Value = sum.ToString();
					}
					else  
					{
						double sum =  result - (stepValue); 
						valueDataObjApp.Value = sum.ToString();
					}
				}

			}
		}
		private void RapidChange ()
		{
			if (this.stepDataObj != null && this.valueDataObj != null) 
			{
				if (CheckLimits (stepDataObj.Value.ToString(), valueDataObj.Value.ToString()))
				{
					double stepValue = double.Parse (stepDataObj.Value.ToString());
					double result = double.Parse  (valueDataObj.Value.ToString());
					if (controlBehaviour == ControlBehaviour.Increment) 
					{
						double sum =  result + (stepValue);
						valueDataObj.Value = sum.ToString();
					}
					else  
					{
						double sum =  result - (stepValue); 
						valueDataObj.Value = sum.ToString();
					}
				}

			}
		}

		

		#region	IScreenSetup Members

		/// <summary>
		/// Install method for the Variant Button
		/// </summary>
		public void Install(Object data)
		{
			// Any argument that is not a ScreenServices leaves _services null.
			_services = data as ScreenServices ;

		}

		/// <summary>
		/// Uninstall method for the Variant Button
		/// </summary>
		public void Uninstall()
		{
		}
		#endregion
	}
}
