/*
 * Holds client configuration as an XML-serializable object: item tree root, user type, energy
 * units, modem port and speed. The password lives only in encrypted form in the public field, so
 * XML stores ciphertext; the Password property, ignored by XML, encrypts on set and decrypts on
 * get with one fixed key.
 */
using System;
using System.ComponentModel.Design;
using Quarerio.Common.Shared;
using Quarerio.TK16L.Common;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace ClientTK16L
{
  /// <summary>
  /// Параметры конфигурирования.
  /// </summary>
  [Serializable]
  [ExcludeObfuscation]
  public class ConfigParams
  {
    [XmlIgnore]
    public string Password
    {
      get
      {
        // A null or empty stored value yields an empty password without calling Decrypt.
        if (this._passwordCrypted == null || this._passwordCrypted.Length <= 0)
          return string.Empty;
        return Cryptography.Decrypt(this._passwordCrypted, _passwordKey);
      }
      set
      {
        // Null or empty input clears the stored value instead of encrypting it.
        if (value == null || value == string.Empty)
        {
          this._passwordCrypted = string.Empty;
        }
        else
        {
          this._passwordCrypted = Cryptography.Encrypt(value, _passwordKey);
        }
      }
    }

    public Item RootItem = new Item();
    /// <summary>
    /// Defaults to the encrypted default password for the User type, matching the default UserType.
    /// </summary>
    public string _passwordCrypted = Cryptography.Encrypt(Quarerio.TK16L.Common.Password.GetPasswordDefault(UserType.User), _passwordKey);
    public Quarerio.Common.Shared.UserType UserType = UserType.User;
    public MeasureActiveEnergy MeasureActiveEnergy = MeasureActiveEnergy.WattHour;
    public MeasureReactiveEnergy MeasureReactiveEnergy = MeasureReactiveEnergy.VarHour;

    public string ModemPort = string.Empty;

    public int ModemSpeed = 115200;

    private const string _passwordKey = "ENCRYPTION_KEY_PLACEHOLDER";
  }
}
