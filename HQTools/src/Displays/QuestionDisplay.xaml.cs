/*
 * A wizard page asks one question, shows the given texts on its two answer buttons, and raises an
 * event for each button. The texts are stored by the constructor and copied into the controls in
 * UserControl_Loaded. The answer events pass on the click's RoutedEventArgs, while Back, Next and
 * Restart send EventArgs.Empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;

// Ignore Spelling: dev

namespace HQTools.Displays {
  /// <summary>
  /// Interaction logic for QuestionDisplay.xaml
  /// </summary>

#pragma warning disable 67
  public partial class QuestionDisplay : UserControl {
    readonly string m_question;
    readonly string m_button1Text;
    readonly string m_button2Text;

    /// <summary>
    /// Skips InitializeComponent, so an instance made this way has no loaded visual tree.
    /// </summary>
    private QuestionDisplay() {
    }
    public QuestionDisplay(string question, string txtButton1, string txtButton2) {
      InitializeComponent();
      m_question = question;
      m_button1Text = txtButton1;
      m_button2Text = txtButton2;
    }
    private void button_1_Click(object sender, RoutedEventArgs e) {
      // Forwards the button's own RoutedEventArgs, unlike the navigation events.
      if (Click_Button1 != null) Click_Button1(this, e);
    }
    private void button_2_Click(object sender, RoutedEventArgs e) {
      if (Click_Button2 != null) Click_Button2(this, e);
    }
    /// <summary>
    /// Runs on each Loaded, reapplying the same stored texts.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e) {
      txtQuestion.Text = m_question;
        btn1.Content = m_button1Text;
btn2.Content = m_button2Text;
    }
    private void button_back_Click(object sender, RoutedEventArgs e) {
      onBack();
    }
    private void button_startover_Click(object sender, RoutedEventArgs e) {
      onRestart();
    }
    private void button_next_Click(object sender, RoutedEventArgs e) {
      onNext();
    }
    void onBack() {
      var handle = Back;
		  if (handle != null) handle(this, EventArgs.Empty);
    }
    void onNext() {
      var handle = Next;
		  if (handle != null) handle(this, EventArgs.Empty);
    }
    void onRestart() {
      var handle = Restart;
		  if (handle != null) handle(this, EventArgs.Empty);
    }
    public event EventHandler<EventArgs> Back, Next, Restart,Click_Button1, Click_Button2;

  }
}
