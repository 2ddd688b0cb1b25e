/*
 * An empty MonoBehaviour in the UNILogin namespace that adds no fields, methods or behaviour of
 * its own.
 */
using SytaRen.TransferModel.Customer;
using JetBrains.Annotations;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using UserModel = SytaRen.TransferModel.User.User;
using LanguageManager = SmartLocalization.LanguageManager;

namespace UNILogin
{
	public class FakeLoginWebGl : MonoBehaviour
	{
	}
}
