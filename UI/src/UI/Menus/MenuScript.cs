/*
 * Base of the menus that UIManager shows one at a time. Back goes back one step: first the actions
 * that the menu registered on opening views inside itself (the newest first), then the menu that
 * LastState belongs to, opened again with that state. A state keeps its menu's own LastState, so
 * the way back goes on from there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Menus
{
	public class MenuState
	{
		public Type menuType;
		public MenuState lastState;
	}

	public class MenuScript : MonoBehaviour
	{
		public string title;

		private List<Action> backActions = new List<Action>();
		private MenuState lastState_;

		public MenuState LastState
		{
			get { return lastState_; }
			set
			{
				lastState_ = value;
				UpdateBackButton();
			}
		}

		public bool HasBackAction
		{
			get { return backActions.Count > 0 || lastState_ != null; }
		}

		public virtual void Init()
		{
			ShowTitle();
		}

		// The menu was asked for again while shown: its inner views are gone.
		public virtual void Reset()
		{
			backActions.Clear();
			ShowTitle();
			UpdateBackButton();
		}

		public virtual void Close()
		{
		}

		public virtual void Back()
		{
			if (backActions.Count > 0)
			{
				Action action = backActions[backActions.Count - 1];
				backActions.RemoveAt(backActions.Count - 1);
				action();
				UpdateBackButton();
			}
			else if (lastState_ != null)
			{
				GameObject menu = UIManager.Instance.CreateMenu(lastState_.menuType);
				if (menu != null)
				{
					menu.GetComponent<MenuScript>().LoadState(lastState_);
				}
			}
		}

		public void RegisterBackButtonEvent(Action action)
		{
			backActions.Add(action);
			UpdateBackButton();
		}

		public virtual MenuState GetState()
		{
			return CreateMenuState<MenuState>();
		}

		public virtual void LoadState(MenuState menuState)
		{
			LastState = menuState.lastState;
		}

		protected T CreateMenuState<T>() where T : MenuState, new()
		{
			return new T { menuType = GetType(), lastState = lastState_ };
		}

		private void ShowTitle()
		{
			UIManager.Instance.hud.title.text = SOLVEDEXLocalization.Instance.getString(title);
		}

		private void UpdateBackButton()
		{
			if (UIManager.Instance.CurrentMenu == this)
			{
				UIManager.Instance.hud.CheckBackButton();
			}
		}
	}
}
