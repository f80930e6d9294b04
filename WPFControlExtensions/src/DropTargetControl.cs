/*
 * A content control that acts as a drop target, accepting a DropPackage only when its content
 * matches one of AcceptedDropTypes as judged by CDragManager.IsObjectOfType. StartPreviewDrop and
 * SomethingDropped return whether the package was accepted and, only then, raise a bubbling routed
 * event carrying it. StopPreviewDrop raises its event without any check. IsPreviewingDrop is a
 * plain dependency property that this class never sets itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections;

namespace WPFControlExtensions
{
	public class DropTargetControl : ContentControl, WPFControlExtensions.IDropTarget
	{
		/// <summary>
		/// Defaults to false.
		/// </summary>
		public static readonly DependencyProperty IsPreviewingDropProperty =
			DependencyProperty.Register("IsPreviewingDrop", typeof(bool),
				typeof(DropTargetControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// Defaults to null, under which every preview and drop is refused, so a target must set it
		/// to accept anything.
		/// </summary>
		public static readonly DependencyProperty AcceptedDropTypesProperty =
			DependencyProperty.Register("AcceptedDropTypes", typeof(IEnumerable<Type>),
				typeof(DropTargetControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

		public static readonly RoutedEvent PackageDropPreviewStartedEvent =
			EventManager.RegisterRoutedEvent("PackageDropPreviewStarted", RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(DropTargetControl));

		public static readonly RoutedEvent PackageDropPreviewEndedEvent =
			EventManager.RegisterRoutedEvent("PackageDropPreviewEnded", RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(DropTargetControl));

		public static readonly RoutedEvent PackageDroppedEvent =
			EventManager.RegisterRoutedEvent("PackageDropped", RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(DropTargetControl));

		public DropTargetControl()
			: base()
		{
		}

		public bool IsPreviewingDrop
		{
			get { return (bool)GetValue(IsPreviewingDropProperty); }
			set { SetValue(IsPreviewingDropProperty, value); }
		}

		public IEnumerable<Type> AcceptedDropTypes
		{
			get { return (IEnumerable<Type>)GetValue(AcceptedDropTypesProperty); }
			set { SetValue(AcceptedDropTypesProperty, value); }
		}

		public virtual bool SomethingDropped(DropPackage _p)
		{
			// A null package, null content or unset type list is refused before CDragManager is
			// consulted; a refusal raises no event and returns false.
			if (_p == null || _p.Content == null || null == AcceptedDropTypes || !CDragManager.IsObjectOfType(_p.Content, AcceptedDropTypes))
				return false;

			// Raised from this control, the event bubbles to its ancestors, and handlers can read
			// the package from PackageDroppedEventArgs.
			RaiseEvent(new PackageDroppedEventArgs(PackageDroppedEvent, this, _p)); 
			return true;
		}

		public virtual bool StartPreviewDrop(DropPackage _p)
		{
			if (_p == null || _p.Content == null || null == AcceptedDropTypes || !CDragManager.IsObjectOfType(_p.Content, AcceptedDropTypes))
				return false;

			// The preview reuses PackageDroppedEventArgs, so handlers read the package the same
			// way as for a drop.
			RaiseEvent(new PackageDroppedEventArgs(PackageDropPreviewStartedEvent, this, _p));
			return true;
		}

		public virtual void StopPreviewDrop(DropPackage _p)
		{
			// No type or null check here, so the ended event fires even for a package that
			// StartPreviewDrop refused, and _p may be null.
			RaiseEvent(new PackageDroppedEventArgs(PackageDropPreviewEndedEvent, this, _p));
		}

		public event RoutedEventHandler PackageDropPreviewStarted
		{
			// Forwarding to AddHandler lets handlers attached here and on ancestors through the
			// routed event share one mechanism.
			add { AddHandler(PackageDropPreviewStartedEvent, value); }
			remove { RemoveHandler(PackageDropPreviewStartedEvent, value); }
		}

		public event RoutedEventHandler PackageDropPreviewEnded
		{
			add { AddHandler(PackageDropPreviewEndedEvent, value); }
			remove { RemoveHandler(PackageDropPreviewEndedEvent, value); }
		}

		public event RoutedEventHandler PackageDropped
		{
			add { AddHandler(PackageDroppedEvent, value); }
			remove { RemoveHandler(PackageDroppedEvent, value); }
		}
	}
}
