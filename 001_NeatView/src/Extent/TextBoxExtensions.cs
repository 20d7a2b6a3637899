using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace NeatView.Extent;

public static class TextBoxExtensions
{
    /// <summary>
    /// 文本框按钮圆角
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.RegisterAttached("CornerRadius", typeof(double), typeof(TextBoxExtensions), new PropertyMetadata(0.0));

    /// <summary>
    /// 设置指定元素的圆角
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    public static void SetCornerRadius(DependencyObject element, double value)
    {
        element.SetValue(CornerRadiusProperty, value);
    }

    /// <summary>
    /// 获取指定元素的圆角
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static double GetCornerRadius(DependencyObject element)
    {
        return (double)element.GetValue(CornerRadiusProperty);
    }

    /// <summary>
    /// 清除文本命令
    /// </summary>
    public static ICommand ClearTextCommand
    {
        get
        {
            // Each get builds a new command; the parameter is the control to clear, and any other
            // type is a no-op.
            return new RelayCommand<object>(o =>
            {
                if (o is TextBox tb)
                    tb.Clear();
                if (o is PasswordBox pb)
                    pb.Clear();

                // Focus returns to the box after clearing so typing can carry on.
                if (o is TextBox tb2)
                    tb2.Focus();
                if (o is PasswordBox pb2)
                    pb2.Focus();
            });
        }
    }

    /// <summary>
    /// 输入框的图标
    /// Attached Property用于在XAML中设置TextBox的图标
    /// 例如:在XAML中可以这样设置:<TextBox Extensions:TextBoxExtensions.Icon="{StaticResource SearchIcon}" />
    /// </summary>
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.RegisterAttached("Icon", typeof(object), typeof(TextBoxExtensions), new PropertyMetadata(null));

    /// <summary>
    /// 获取指定元素的图标
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static object GetIcon(DependencyObject element)
    {
        return element.GetValue(IconProperty);
    }

    /// <summary>
    ///设置指定元素的图标
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    public static void SetIcon(DependencyObject element, object value)
    {
        element.SetValue(IconProperty, value);
    }

    /// <summary>
    ///静态水印的附加属性。JS口：绑定<c>IsStaticWatermark="{Binding IsInputSearchValue}"</c>をご覧ください。
    /// </summary>
    public static readonly DependencyProperty IsStaticWatermarkProperty =
        DependencyProperty.RegisterAttached("IsStaticWatermark", typeof(bool), typeof(TextBoxExtensions), new PropertyMetadata(false));

    /// <summary>
    ///静的水印を設定します
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    public static void SetIsStaticWatermark(DependencyObject element, bool value)
    {
        element.SetValue(IsStaticWatermarkProperty, value);
    }

    /// <summary>
    ///静的水印を得る
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static bool GetIsStaticWatermark(DependencyObject element)
    {
        return (bool)element.GetValue(IsStaticWatermarkProperty);
    }

    /// <summary>
    ///TextBox 左侧附加内容模板的附加属性,JS口：指定属性<c>TextBoxExtensions.AdditionalLeftContentTemplate</c>
    ///用于在左侧显示除Icon外的自定义内容（如ComboBox、ComboBoxItem更多项等）
    /// </summary>
    public static readonly DependencyProperty AdditionalLeftContentTemplateProperty =
        DependencyProperty.RegisterAttached("AdditionalLeftContentTemplate", typeof(DataTemplate), typeof(TextBoxExtensions), new PropertyMetadata(null));

    /// <summary>
    /// 获取指定元素的附加左侧内容模板
    /// </summary>
    /// <param name="element">指定元素</param>
    /// <returns>指定元素的附加左侧内容模板</returns>
    public static DataTemplate GetAdditionalLeftContentTemplate(DependencyObject element)
    {
        return (DataTemplate)element.GetValue(AdditionalLeftContentTemplateProperty);
    }

    /// <summary>
    ///设置指定元素的附加左侧内容模板
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    public static void SetAdditionalLeftContentTemplate(DependencyObject element, DataTemplate value)
    {
        element.SetValue(AdditionalLeftContentTemplateProperty, value);
    }

    /// <summary>
    /// TextBox 附加内容模板的附加属性,JS口：指定属性<c>TextBoxExtensions.AdditionalContentTemplate</c>
    /// 用于在文本框右侧显示自定义内容（如按钮、复选框等）
    /// </summary>
    public static readonly DependencyProperty AdditionalContentTemplateProperty =
        DependencyProperty.RegisterAttached("AdditionalContentTemplate", typeof(DataTemplate), typeof(TextBoxExtensions), new PropertyMetadata(null));

    /// <summary>
    /// 获取指定元素的附加内容模板
    /// </summary>
    /// <param name="element">指定元素</param>
    /// <returns>指定元素的附加内容模板</returns>
    public static DataTemplate GetAdditionalContentTemplate(DependencyObject element)
    {
        return (DataTemplate)element.GetValue(AdditionalContentTemplateProperty);
    }

    /// <summary>
    /// 设置指定元素的附加内容模板
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    public static void SetAdditionalContentTemplate(DependencyObject element, DataTemplate value)
    {
        element.SetValue(AdditionalContentTemplateProperty, value);
    }

    /// <summary>
    /// 输入有效性的附加属性,JS口：指定属性<c>TextBoxExtensions.IsValid</c>
    /// 用于指示输入是否符合格式要求
    /// 当设置为 false 时，可以配合 InputValidationRule 显示验证失败样式
    /// </summary>
    public static readonly DependencyProperty IsValidProperty =
        DependencyProperty.RegisterAttached("IsValid", typeof(bool), typeof(TextBoxExtensions), new PropertyMetadata(true));

    /// <summary>
    /// 获取指定元素的输入有效性
    /// </summary>
    /// <param name="element">指定元素</param>
    /// <returns>指定元素的输入有效性</returns>
    public static bool GetIsValid(DependencyObject element)
    {
        return (bool)element.GetValue(IsValidProperty);
    }

    /// <summary>
    /// 设置指定元素的输入有效性
    /// </summary>
    /// <param name="element">指定元素</param>
    /// <param name="value">指定元素的输入有效性</param>
    public static void SetIsValid(DependencyObject element, bool value)
    {
        element.SetValue(IsValidProperty, value);
    }
}
