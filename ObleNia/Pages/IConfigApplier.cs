using LdapSynchronizationEngine;

namespace ObleNia.Pages
{
  /// <summary>
  /// A wizard page that shows the values of a saved config.
  /// </summary>
  public interface IConfigApplier
  {
    void ApplyConfig(EngineConfig config);
  }
}
