/*
 * Sets the mouse cursor for a resize handle. The edge or corner in ResizeMode picks a sizing
 * cursor, which is applied application-wide through Mouse.OverrideCursor while the pointer is over
 * the handle and cleared when it leaves. The mode starts as None, whose cursor is null, so an
 * unconfigured handle sets no override.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace AuthoringTool
{
    /// <summary>
    /// ResizeBox.xaml の相互作用ロジック
    /// </summary>
    public partial class ResizeBox : UserControl
    {
        #region Fields

        private ResizeMode _resizeMode;
        
        #endregion

        #region Properties

        /// <summary>
        /// ResizeModeを取得、設定する。
        /// </summary>
        public ResizeMode ResizeMode
        {
            get
            {
                return _resizeMode;
            }
            set
            {
                // The mode is read only when the pointer enters, so a change made while hovering
                // takes effect on the next entry.
                _resizeMode = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ResizeBox()
        {
            InitializeComponent();
            _resizeMode = ResizeMode.None;
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// ハンドルに対して、マウスが入ってきた際の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResizeBox_MouseEnter(object sender, EventArgs e)
        {
            // OverrideCursor applies to the whole application, which is why leaving the handle
            // must reset it.
            Mouse.OverrideCursor = GetCursor(_resizeMode);
        }

        /// <summary>
        /// ハンドルに対して、マウスが出ていった際の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResizeBox_MouseLeave(object sender, EventArgs e)
        {
            // マウスカーソルとしてデフォルトに戻す。
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// ResizeModeに応じたMouseのカーソルを返します。
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        private Cursor GetCursor(ResizeMode mode)
        {
            // Opposite edges and opposite corners share one cursor, since each pair drags along
            // the same axis or diagonal.
            switch (mode)
            {
                case ResizeMode.Right:
                case ResizeMode.Left:
                    {
                        return Cursors.SizeWE;
                    }

                case ResizeMode.Top:
                case ResizeMode.Bottom:
                    {
                        return Cursors.SizeNS;
                    }

                case ResizeMode.UpperRight:
                case ResizeMode.LowerLeft:
                    {
                        return Cursors.SizeNESW;
                    }

                case ResizeMode.UpperLeft:
                case ResizeMode.LowerRight:
                    {
                        return Cursors.SizeNWSE;
                    }
            }

            // None and any unlisted value give null, which clears any override.
            return null;
        }

        #endregion
    }
}
