using System.ComponentModel;
using System.Windows;

namespace LorraRex {
  /// <summary>
  /// Different languages.
  /// </summary>
  public enum Language
  {
    Not_defined,
    English,
    German,
    German_and_English
  } // enum Language
  /// <summary>
  /// Different auto code completion options.
  /// </summary>
  public enum OptionCodeCompletion
  {
    [Description("Switch code completion off")]
    Off,
    [Description("Code completion for blocks")]
    Blocks,
    [Description("Code completion for LaTeX")]
    LaTeX,
    [Description("Code completion for blocks and LaTeX")]
    All
  } // enum OptionCodeCompletion
  /// <summary>
  /// Different auto update options.
  /// </summary>
  public enum OptionAutoUpdate
  {
    [Description("Switch auto update off")]
    Off,
    [Description("Install updates at startup")]
    Install,
    [Description("Update notification only")]
    Notify
  } // enum OptionAutoUpdate
} // namespace LorraRex
