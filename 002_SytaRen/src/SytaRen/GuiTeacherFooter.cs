/*
 * Shows the logged-in user's full name and institutions in a footer, and lets the user switch the
 * selected institution or ask to edit the user or the institution. Each time the footer is enabled
 * it reads the current user from the login manager. With zero or one institution it shows a plain
 * label; with two or more it shows a dropdown sorted by name. Choosing a dropdown entry writes
 * that institution back to the login manager as the selection. The edit buttons raise events
 * through the event manager, carrying the user object or the selected institution's id.
 */
using System;
using System.Linq;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.User;
using SytaRen.Utilities.Extensions;
using SytaRen.Extensions;
using SytaRen.Services;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen {

public class GuiTeacherFooter : MonoBehaviour {
  private User user = null;

  [Inject]
  public EventManager EventManager { private get; set; }

  [Inject]
  public ILoginManager Login { private get; set; }

  [SerializeField]
  TMP_Text labelFooter = null;

  [SerializeField]
  TMP_Text labelFooterRight = null;

  [SerializeField]
  TMP_Dropdown ddInsts = null;

  [SerializeField]
  Button btnEditUser = null;

  [SerializeField]
  Button btnEditInst = null;

  void Start() {
    btnEditUser.onClick.AddListener(OnEditUserClicked);
    btnEditUser.GetComponentInChildren<TMP_Text>().SetTextSafe(string.Empty);
    btnEditInst.onClick.AddListener(OnEditInstClicked);
    btnEditInst.GetComponentInChildren<TMP_Text>().SetTextSafe(string.Empty);
    ddInsts.onValueChanged.AddListener(OnInstChanged);
  }

  /// <summary>
  /// Runs on every enable, so the footer picks up a user who logged in or changed while it was
  /// hidden. With no user, the labels keep their earlier text and only the edit-institution button
  /// is hidden.
  /// </summary>
  void OnEnable() {
    user = Login.CurrentUser;
    if (user != null) {
      labelFooter.text = user.FullName;
      UpdateUserInsts();
    }
    btnEditInst.gameObject.SetActive((user != null) && (user.Institutions.Count > 0));
  }

  private void UpdateUserInsts() {
    // The label and the dropdown are never shown together: the label covers zero or one
    // institution, and the dropdown covers two or more.
    labelFooterRight.gameObject.SetActive(user.Institutions.Count <= 1);
    ddInsts.gameObject.SetActive(user.Institutions.Count > 1);
    switch (user.Institutions.Count) {
      case 0:
        labelFooterRight.text = string.Empty;
        break;
      case 1:
        labelFooterRight.text = user.Institutions.First().Name;
        break;
      default:
        SetupUserInstitution();
        break;
    }
  }

  private void SetupUserInstitution() {
    // OrderBy is deferred, so each later use of ordered sorts user.Institutions again.
    var ordered = user.Institutions.OrderBy(i => i.Name);

    ddInsts.SetOptions(ordered, i => i.Name, false);
    // Selects the dropdown entry that matches the login manager's current institution, so the
    // dropdown reflects the existing selection rather than a default.
    ddInsts.SetValueByTag(Login.SelectedInstitution);

    int maxTextSize = 0;
    if (!ordered.IsEmpty()) {
      maxTextSize = ordered.Max(institution => institution.Name?.Length ?? 0);
    }

    LayoutElement layoutElement = ddInsts.GetComponent<LayoutElement>();
    // The width is an estimate from the longest name, with a floor of 150: a 20-character name
    // gives 192, and a 10-character name gives 96, which is raised to 150.
    layoutElement.preferredWidth = Mathf.Max(150, maxTextSize * 9.6f);
  }

  private void OnInstChanged(int index) {
    // The index is ignored; the institution is read from the dropdown's current entry instead.
    Login.SelectedInstitution = ddInsts.GetTag<Institution>();
  }

  private void OnEditUserClicked() {
    EventManager.TriggerEvent(EventManager.Event.OnEditTeacher, this, user);
  }

  private void OnEditInstClicked() {
    // Reads Id from the selected institution, so a selection must exist whenever this button can
    // be clicked.
    EventManager.TriggerEvent(EventManager.Event.OnEditInstitution, this, Login.SelectedInstitution.Id);
  }
}

} // namespace SytaRen
