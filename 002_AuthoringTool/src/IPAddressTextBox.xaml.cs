using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace AuthoringTool
{
	/// <summary>
	/// IPAddressTextBox.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class IPAddressTextBox : UserControl
	{
		/// <summary>
		/// Tunnel routing means parent elements see this as a preview-style event before any
		/// handler on the control itself.
		/// </summary>
		public static RoutedEvent IPTextChangedEvent = EventManager.RegisterRoutedEvent("IPTextChanged",
																						RoutingStrategy.Tunnel,
																						typeof(RoutedEventHandler),
																						typeof(IPAddressTextBox));

		public static RoutedEvent IPTextInputEnterEvent = EventManager.RegisterRoutedEvent("IPTextInputEnter",
																							RoutingStrategy.Tunnel,
																							typeof(RoutedEventHandler),
																							typeof(IPAddressTextBox));

		public static readonly DependencyProperty IPAddressStringProperty = DependencyProperty.Register("IPAddressString",
																										typeof(string),
																										typeof(IPAddressTextBox),
																										new PropertyMetadata(string.Empty));

		public string IPAddressString
		{
			get { return (string) GetValue(IPAddressStringProperty); }
			private set { SetValue(IPAddressStringProperty, value); }
		}

		public event RoutedEventHandler IPTextChanged
		{
			add { AddHandler(IPTextChangedEvent, value); }
			remove { RemoveHandler(IPTextChangedEvent, value); }
		}

		public event RoutedEventHandler InputEnter
		{
			add { AddHandler(IPTextInputEnterEvent, value); }
			remove { RemoveHandler(IPTextInputEnterEvent, value); }
		}

		public IPAddressTextBox()
		{
			InitializeComponent();

			IPAddressString = string.Empty;
		}

		/// <summary>
		/// IPAddress Text Changed Event 
		/// </summary>
		private void RaiseTextChangedEvent()
		{
			// 이벤트를 발생하는 객체를 생성하여 값을 셋팅하여 피드백을 준다.
			var eventToRaise = new IPTextChangedEventArgs(IPAddressString);

			// 이벤트 명을 설정
			eventToRaise.RoutedEvent = IPTextChangedEvent;
			// Raised on every keystroke in any part, so listeners get partial addresses such as
			// "192.1.." and must validate them themselves.
			RaiseEvent(eventToRaise);
		}

		/// <summary>
		/// Raise InputEnter Event
		/// </summary>
		private void RaiseInputEnterEvent()
		{
			var eventToRaise = new RoutedEventArgs(IPTextInputEnterEvent);
			RaiseEvent(eventToRaise);
		}
		
		/// <summary>
		/// Create a string through a value input in Val1, Val2, Val3 and Val4.
		/// </summary>
		private void CreateIPAddressString()
		{
			// Empty parts still produce their dots, so a cleared control yields "..." rather than
			// an empty string.
			IPAddressString = string.Format("{0}.{1}.{2}.{3}", Val1.Text, Val2.Text, Val3.Text, Val4.Text);
		}

		/// <summary>
		/// Move the cursor to next control.
		/// </summary>
		/// <param name="textBox"></param>
		private void MoveNextControl(TextBox textBox)
		{
			// Val4 has no next box, so calls from it do nothing.
			if (textBox == Val1)
			{
				Val2.Focus();
			}
			
			else if (textBox == Val2)
			{
				Val3.Focus();
			}

			else if (textBox == Val3)
			{
				Val4.Focus();
			}
		}

		/// <summary>
		/// Move the cursor to prev control.
		/// </summary>
		/// <param name="textBox"></param>
		private void MovePrevControl(TextBox textBox)
		{
			// press back when empty text
			if ( textBox == Val2 && Val2.Text.Length == 0 )
			{
				Val1.Focus();
			}
			else if ( textBox == Val3 && Val3.Text.Length == 0)
			{
				Val2.Focus();
			}
			else if( textBox == Val4 && Val4.Text.Length == 0)
			{
				Val3.Focus();
			}
		}

		/// <summary>
		/// Each assignment fires TextChanged, so clearing raises IPTextChanged four times and ends
		/// with IPAddressString set to "...".
		/// </summary>
		public void TextClear()
		{
			Val1.Text = string.Empty;
			Val2.Text = string.Empty;
			Val3.Text = string.Empty;
			Val4.Text = string.Empty;
		}

		/// <summary>
		/// ValueTextInput PreviewTextInput Event Handler 
		/// </summary>
		/// <param name="sender">this</param>
		/// <param name="args"> Keyboard Input Event Args</param>
		private void ValueTextInput(Object sender, TextCompositionEventArgs args)
		{
			TextBox textBox = sender as TextBox;
			if (textBox != null)
			{
				// A dot only advances focus when the box already holds a digit, so typing "." into
				// an empty part is ignored.
				if (textBox.Text.Length != 0)
				{
					if (args.Text == ".")
						MoveNextControl(textBox);
				}
			}

			// input filter only digit
			args.Handled = new Regex("[0-9]").IsMatch(args.Text) == false;
		}

		/// <summary>
		/// Value Text KeyDown Event Handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ValueTextKeyDown(object sender, KeyEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			if (textBox != null)
			{
				// Enter moves to the next box, and only in Val4 does it also raise InputEnter.
				if (e.Key == Key.Return)
				{
					MoveNextControl( textBox );

					if (textBox == Val4)
					{
						RaiseInputEnterEvent();
					}
				}
				else if (e.Key == Key.Back)
				{
					MovePrevControl(textBox);
				}
			}
		}

		/// <summary>
		/// Value Text Changed Event Handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ValueTextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			if( textBox != null)
			{
				// Reaching MaxLength (3) jumps to the next box automatically, so "192" in Val1
				// moves the caret to Val2.
				if( textBox.Text.Length == textBox.MaxLength )
					MoveNextControl(textBox);
			}
			// The string is rebuilt before the event fires, so handlers always read the current
			// value.
			CreateIPAddressString();
			RaiseTextChangedEvent();
		}

	}

	public class IPTextChangedEventArgs : RoutedEventArgs
	{
		public string Text { get; set; }

		public IPTextChangedEventArgs(string text)
		{
			Text = text;
		}
	}
}
