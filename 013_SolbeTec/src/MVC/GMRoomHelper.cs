using SolbeTec.DnD;
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.MVCFormat;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GMX;
using SolbeTec.MVC;

namespace SolbeTec.MVC
{
	public static class GMRoomHelper
	{
		static Random UniqueNameRandom = new Random();

		internal static Dictionary<GMRLayer_Model, GMRLayer_Model> RetrieveAllSubLayers(List<GMRLayer_Model> _layers, GMRLayer_Model _parent)
		{
			var dLayers = new Dictionary<GMRLayer_Model, GMRLayer_Model>();
			foreach(var lyr in _layers)
			{
				dLayers[lyr] = _parent;
				if(lyr.layers != null && lyr.layers.Count > 0)
				{
					// Flattens the whole tree, recording each layer's immediate owning layer.
					foreach(var kv in RetrieveAllSubLayers(lyr.layers, lyr))
						dLayers[kv.Key] = kv.Value;
				}
			}
			return dLayers;
		}
		internal static GMRLayer_Model FindOwnerLayer(GMRLayer_Model _findlayer, GMRLayer_Model _parentlayer, List<GMRLayer_Model> _parentLayers)
		{
			foreach(var _parentLayer in _parentLayers)
			{
				// The owner is returned, not the matched layer. A top-level match gives the owner
				// passed in by the caller.
				if(_parentLayer == _findlayer)
					return _parentlayer;
				var mlyr = FindOwnerLayer(_findlayer, _parentLayer, _parentLayer.layers);
				if(mlyr != null)
					return mlyr;
			}
			return null;
		}
		internal static GMRLayer_Model FindOrCreateChildLayer(Dictionary<GMRLayer_Model, GMRLayer_Model> _layers, GMRLayer_View _parentLayer, GMRLayer_Model _newOwnerLayer, GMRoom_View _ownerRoom, List<GMRLayer_Model> _changedLayers)
		{
			// Matches by parent view first. If that fails, it matches by name and model type so
			// that a layer whose link was lost can still be reused.
			var kv = _layers.FirstOrDefault(x => x.Key.parentLayer == _parentLayer);
			if(kv.Key == null)
				kv = _layers.FirstOrDefault(x => x.Key.name == _parentLayer.name && x.Key.modelName == _parentLayer.modelName);
			GMRLayer_Model layer = kv.Key;
			if(kv.Key != null)
			{
				var owner = kv.Value;
				if(owner != null && owner != _newOwnerLayer)
				{
					// Detaches the reused layer from its previous owner and records that owner for
					// a later change notification.
					owner.layers.Remove(layer);
					//not listening for layer events while updating layers
					if(!_changedLayers.Contains(owner))
						_changedLayers.Add(owner);
				}
				// Removing the layer from the map protects it from the deletion pass that follows.
				_layers.Remove(layer);
			}
			else
			{
				// The new layer is created in the child room with the parent's model type and
				// listed as changed.
				layer = IDE.ModelManager.CreateObject<GMRLayer_Model>(_parentLayer.modelName, _ownerRoom);
				_changedLayers.Add(layer);
			}
			if(layer.parentLayer != _parentLayer)
				layer.parentLayer = _parentLayer;
			return layer;
		}
		internal static GMRLayer_Model FindChildLayer(List<GMRLayer_Model> _layers, GMRLayer_View _parentLayer)
		{
			GMRLayer_Model layer = _layers.FirstOrDefault(x => x.parentLayer == _parentLayer);
			if(layer == null)
			{
				foreach(var ll in _layers)
				{
					if(ll.layers != null)
					{
						layer = FindChildLayer(ll.layers, _parentLayer);
						if(layer != null)
							return layer;
					}
				}
			}
			return layer;
		}
		internal static void ClearSubLayerParents(List<GMRLayer_Model> _layers)
		{
			if(_layers != null)
			{
				foreach(var lyr in _layers)
				{
					if(lyr.parentLayer != null)
						lyr.parentLayer = null;
				}
			}
		}
		internal static void UpdateLayersParent(GMRoom_Model _room)
		{
			if(_room.inheritLayers)
			{
				var bCreationOrder = _room.inheritCreationOrder;
				var layers = _room.layers;

				// Maps each existing layer to its owning layer, with null for top-level layers.
				// Layers that are reused are taken out, and whatever is left is deleted at the
				// end.
				var oldLayers = GMRoomHelper.RetrieveAllSubLayers(layers, null);
				var newLayers = new List<GMRLayer_Model>();
				var parentLayers = _room.parentRoom.layers;
				if(parentLayers == null)
					parentLayers = new List<GMRLayer_View>();

				//layers created to ensure inheritance is preserved
				var createdLayers = new List<GMRLayer_Model>();

				// This flag makes ShouldBreakLayerInheritance return false while the list is being
				// rebuilt.
				_room.updatingLayers = true;
				foreach(var parentLayer in parentLayers)
				{
					// A null owner means the layer belongs at room level. It is detached from any
					// layer that currently owns it.
					var layer = FindOrCreateChildLayer(oldLayers, parentLayer, null, _room.view, createdLayers);
					newLayers.Add(layer);
					GMRoomHelper.UpdateSubLayersParent(layer, oldLayers, createdLayers);
				}

				//preserve order of local layers
				//put local layers before inherited so that local instances are drawn on top of inherited ones
				var index = 0;
				foreach(var layer in layers)
				{
					if(layer.parentLayer == null)
					{
						newLayers.Insert(index++, layer);
						oldLayers.Remove(layer);
					}
				}

				// The list is replaced only when it differs. The flag is then set again so that
				// the room keeps inheriting after the assignment.
				if(!ResourceHelper.CompareResourcePropertyValue(layers, newLayers))
				{
					_room.layers = newLayers;
					_room.inheritLayers = true;
				}

				foreach(var kv in oldLayers)
				{
					var layer = kv.Key;
					var owner = kv.Value;

					//only delete layers which have not been moved to a different parent
					//newLayers has already been set into _room.layers
					//don't want to accidentally delete a parent layer which we were just about to move into this room
					if(owner == null || owner.layers == null || !owner.layers.Contains(layer) || owner.deleted)
						layer.Delete();
				}

				// Change notifications are raised once, after the whole tree has been rebuilt.
				foreach(var _layer in createdLayers)
					_layer.LayersChanged();

				GMRoomHelper.CreateNewItemNames(_room.layers, _room.controller);

				_room.updatingLayers = false;
				// Creation-order inheritance is restored if it was on before the layer update.
				if(bCreationOrder)
					_room.inheritCreationOrder = true;
				_room.Throw_OnChange("layers");
			}
			else
				GMRoomHelper.ClearSubLayerParents(_room.layers);
		}
		internal static void UpdateSubLayersParent(GMRLayer_Model _updateLayer, Dictionary<GMRLayer_Model, GMRLayer_Model> _oldLayers, List<GMRLayer_Model> _changedLayers)
		{
			if(_updateLayer.inheritSubLayers)
			{
				var newSubLayers = new List<GMRLayer_Model>();
				var parentLayers = _updateLayer.parentLayer.layers;
				if(parentLayers == null)
					parentLayers = new List<GMRLayer_View>();

				foreach(var parentLayer in parentLayers)
				{
					var layer = GMRoomHelper.FindOrCreateChildLayer(_oldLayers, parentLayer, _updateLayer, _updateLayer.m_ownerRoom.view, _changedLayers);
					newSubLayers.Add(layer);
					GMRoomHelper.UpdateSubLayersParent(layer, _oldLayers, _changedLayers);
				}

				if(!ResourceHelper.CompareResourcePropertyValue(_updateLayer.layers, newSubLayers))
				{
					// Layer events are suppressed during the assignment, and callers send them
					// later through the changed list.
					_updateLayer.suppressLayerEvents = true;
					_updateLayer.layers = newSubLayers;
					_updateLayer.suppressLayerEvents = false;
					_updateLayer.inheritSubLayers = true;
					if(!_changedLayers.Contains(_updateLayer))
						_changedLayers.Add(_updateLayer);
				}
			}
			else
				ClearSubLayerParents(_updateLayer.layers);
		}
		internal static void CreateNewItemNames(List<GMRLayer_Model> _layers, GMRoom_Controller _room)
		{
			foreach(var layer in _layers)
			{
				var instLayer = layer as GMRInstanceLayer_Model;
				if(instLayer != null)
				{
					if(instLayer.instances != null)
					{
						foreach(var inst in instLayer.instances)
						{
							if(string.IsNullOrEmpty(inst.name))
								inst.name = CreateUniqueInstanceName(inst.controller);
						}
					}
				}
				else
				{
					var assetLayer = layer as GMRAssetLayer_Model;
					if(assetLayer != null)
					{
						if(assetLayer.assets != null)
						{
							foreach(var asset in assetLayer.assets)
							{
								if(string.IsNullOrEmpty(asset.name))
									asset.name = CreateUniqueAssetName(asset.controller);
							}
						}
					}
				}
				CreateNewItemNames(layer.layers, _room);
			}
		}
		internal static bool ShouldBreakLayerInheritance(GMRoom_Model _room, List<GMRLayer_Model> _layers)
		{
			if(_layers == null)
				return true;
			if(_room.updatingLayers)
				return false; //don't break inheritance while we're still updating
			var parentLayers = _room.parentRoom.layers;
			int layerCount = _layers.Count;
			int parentLayerCount = parentLayers.Count;
			int index = -1;
			// Local layers may only come before the inherited block.
			for(int i = 0; i < layerCount; i++)
			{
				var layer = _layers[i];
				if(layer.parentLayer == null)
				{
					//orphan layer, must be after parent layers
					if(index >= 0)
						return true;
				}
				else
				{
					//determine where parent layers start
					if(index < 0)
					{
						index = i;
						// Inherited layers must form one trailing block that is exactly as long as
						// the parent's layer list.
						if(parentLayerCount != (layerCount - index))
							return true;
					}
					//check if layer parent is in correct order
					if(parentLayers[i - index] != layer.parentLayer)
						return true;
				}
			}
			return false;
		}
		internal static GMRItem_Model FindOrCreateChildItem(List<GMRItem_Model> _instances, GMRItem_View _parentInstance, GMRoom_View _ownerRoom)
		{
			// Matching also accepts the original parent id, so items whose parent link was reset
			// still pair up with their parent.
			var instance = _instances.FirstOrDefault(x => x.parentItem == _parentInstance || x.m_originalParentID == _parentInstance.id);
			if(instance != null)
			{
				// Removing the item here means that whatever stays in the list afterwards is
				// deleted as orphaned.
				_instances.Remove(instance);
			}
			else
			{
				instance = IDE.ModelManager.CreateObject<GMRItem_Model>(_parentInstance.modelName, _ownerRoom);
			}
			if(instance.parentItem != _parentInstance)
				instance.parentItem = _parentInstance;
			return instance;
		}
		internal static void UpdateInstanceInheritance(GMRInstanceLayer_Model _layer)
		{
			//update instance list to match parent layer
			if(_layer.inheritLayerSettings)
			{
				var prevInheritCreationOrder = _layer.m_ownerRoom.inheritCreationOrder;
				var instances = _layer.instances.Cast<GMRItem_Model>().ToList();
				var newInstances = new List<GMRInstance_Model>();
				var parentInstances = _layer.parentLayer.instances;
				if(parentInstances == null)
					parentInstances = new List<GMRInstance_View>();
				var ownerRoom = _layer.m_ownerRoom.view;

				foreach(var parentInstance in parentInstances)
				{
					var instance = GMRoomHelper.FindOrCreateChildItem(instances, parentInstance, ownerRoom) as GMRInstance_Model;
					newInstances.Add(instance);
				}

				//preserve order of local instances
				//put local instances before inherited so that local instances are drawn on top of inherited ones
				var index = 0;
				var count = _layer.instances.Count;
				// Local instances in the first half of the old list go to the front, and those in
				// the second half go to the end. With count 5, half is 2, so only indices 0 and 1
				// are put before the inherited ones.
				var half = (int)(count * 0.5F);
				for(int i = 0; i < count; ++i)
				{
					var instance = _layer.instances[i];
					if(instance.parentItem == null)
					{
						if(i < half)
							newInstances.Insert(index++, instance);
						else
							newInstances.Add(instance);
						instances.Remove(instance);
					}
				}

				//update the instances
				if(!ResourceHelper.CompareResourcePropertyValue(_layer.instances, newInstances))
				{
					_layer.instances = newInstances;
					_layer.inheritLayerSettings = true;

					//create instance names for items inherited from an instance layer
					//do not create names when updating entire layers (such as when parenting a layer to another)
					if(!ownerRoom.updatingLayers)
					{
						foreach(var inst in _layer.instances)
						{
							if(string.IsNullOrEmpty(inst.name))
								inst.name = CreateUniqueInstanceName(inst.controller);
						}
					}
				}

				// Creation-order inheritance was on before this update and is now off. It is
				// switched back on rather than being recomputed.
				if(prevInheritCreationOrder && !_layer.m_ownerRoom.inheritCreationOrder)
				{
					//we updated the parent layer instances above so the parent
					//creation order is now out of sync with layer instances
					//but the child instance order may now be valid so set inheritence
					_layer.m_ownerRoom.inheritCreationOrder = true;
				}
				else
				{
					GMRoomHelper.UpdateInstanceCreationInheritance(_layer.m_ownerRoom);
				}

				//delete any leftover instances that no longer have a parent
				foreach(var inst in instances)
					inst.Delete();
			}
			else
				GMRoomHelper.ClearItemInheritance(_layer.instances);
		}
		internal static void UpdateAssetInheritance(GMRAssetLayer_Model _layer)
		{
			//update instance asset list to match parent layer
			if(_layer.inheritLayerSettings)
			{
				var assets = _layer.assets.Cast<GMRItem_Model>().ToList();
				var newAssets = new List<GMRItem_Model>();
				var parentAssets = _layer.parentLayer.assets;
				if(parentAssets == null)
					parentAssets = new List<GMRItem_View>();
				var ownerRoom = _layer.m_ownerRoom.view;
				foreach(var parentAsset in parentAssets)
				{
					var asset = GMRoomHelper.FindOrCreateChildItem(assets, parentAsset, ownerRoom);
					newAssets.Add(asset);
				}
				//preserve order of local instances
				//put local instances after asset layers inherited so that local instances sit on top of inherited ones
				var count = _layer.assets.Count;
				for(int i = 0; i < count; ++i)
				{
					var asset = _layer.assets[i];
					if(asset.parentItem == null)
					{
						newAssets.Add(asset);
						assets.Remove(asset);
					}
				}

				if(!ResourceHelper.CompareResourcePropertyValue(_layer.assets, newAssets))
				{
					_layer.assets = newAssets;
					_layer.inheritLayerSettings = true;

					//create asset names for assets inherited from asset layer
					//do not create names when updating entire layers (such as when parenting a layer to another)
					if(!ownerRoom.updatingLayers)
					{
						foreach(var asset in _layer.assets)
						{
							if(string.IsNullOrEmpty(asset.name))
								asset.name = CreateUniqueAssetName(asset.controller);
						}
					}
				}

				foreach(var asset in assets)
					asset.Delete();
			}
			else
				GMRoomHelper.ClearItemInheritance(_layer.assets);
		}
		internal static void UpdateInstanceCreationInheritance(GMRoom_Model _room)
		{
			if(_room.inheritCreationOrder)
			{
				var newCreationOrder = new List<GMRInstance_Controller>();
				var parentCreationOrder = _room.parentRoom.instanceCreationOrder;
				if(parentCreationOrder == null)
					return; //shouldn't happen but just to be safe
				foreach(var inst in parentCreationOrder)
				{
					var newInstanceController = _room.instanceCreationOrder.FirstOrDefault(_inst => _inst.parentItem == inst.view);
					if(newInstanceController != null)
						newCreationOrder.Add(newInstanceController);
				}

				//preserve order of local instances
				//put local instances before inherited so that local instances are drawn on top of inherited ones
				var index = 0;
				var count = _room.instanceCreationOrder.Count;
				// This uses the same split as the instance list. Local entries before the midpoint
				// stay ahead of inherited ones and the rest follow them.
				var half = (int)(count * 0.5F);
				for(int i = 0; i < count; ++i)
				{
					var inst = _room.instanceCreationOrder[i];
					if(inst.parentItem == null)
					{
						if(i < half)
							newCreationOrder.Insert(index++, inst);
						else
							newCreationOrder.Add(inst);
					}
				}

				if(!ResourceHelper.CompareResourcePropertyValue(_room.instanceCreationOrder, newCreationOrder))
				{
					_room.instanceCreationOrder = newCreationOrder;
					_room.inheritCreationOrder = true;
				}
			}
		}
		// Call this before saving the room to fill out instanceCreationOrderIDs
		internal static void UpdateInstanceCreationOrder(GMRoom_Model _room)
		{
			if(_room != null)
			{
				bool bChanged = false;
				if(_room.instanceCreationOrderIDs == null)
					_room.instanceCreationOrderIDs = new List<Guid>();
				var newInstanceCreationOrder = _room.instanceCreationOrderIDs;

				var instanceLayerIds = new List<Guid>();
				// Sub-layers are included, so nested instance layers contribute their instances as
				// well.
				foreach(var instanceLayer in RetrieveAllSubLayers(_room.layers).OfType<GMRInstanceLayer_Model>())
				{
					foreach(var instance in instanceLayer.instances)
					{
						instanceLayerIds.Add(instance.id);
					}
				}

				// Figure out what the instances were
				foreach(var ic in newInstanceCreationOrder.Except(instanceLayerIds).ToList())
				{
					bChanged = true;
					newInstanceCreationOrder.Remove(ic);
				}

				// Figure out what are the new instances
				foreach(var id in instanceLayerIds.Except(newInstanceCreationOrder))
				{
					bChanged = true;
					newInstanceCreationOrder.Add(id);
				}

				if(bChanged)
				{
					_room.instanceCreationOrderIDs = newInstanceCreationOrder;
				}
			}
		}
		internal static void ClearItemInheritance<T>(List<T> _items) where T : GMRItem_Model
		{
			if(_items != null)
			{
				foreach(var item in _items)
				{
					if(item.parentItem != null)
						item.parentItem = null;
				}
			}
		}
		internal static bool ShouldBreakInstancesInheritance(GMRInstanceLayer_Model _layer, List<GMRInstance_Model> _instances)
		{
			if(_instances == null)
				return true;
			var parentInstances = _layer.parentLayer.instances;
			int instCount = _instances.Count;
			int parentCount = parentInstances.Count;
			if(instCount < parentCount)
				return true; //child instances can not be fewer than parent instances and maintain inheritance

			int firstParentIndex = -1;
			int lastParentIndex = -1;
			for(int i = 0; i < instCount; i++)
			{
				var inst = _instances[i];
				if(inst.parentItem == null)
				{
					//this instance has no parent
					//if we've had some instance without parents then we've broken parent order
					if(firstParentIndex >= 0 && lastParentIndex < 0)
						lastParentIndex = i - 1;
				}
				else
				{
					//this instance has a parent
					//if we've reached here previously and last parent index has already been set we've broken parent order
					if(lastParentIndex >= 0)
						return true;
					if(firstParentIndex < 0)
						firstParentIndex = i;
					//this assumes all parents are contiguous which should be true since we always add them in creation order and remove on deletion
					var parentIndex = i - firstParentIndex;
					// An inherited entry beyond the parent count, or matched against the wrong
					// parent, breaks inheritance.
					if(parentIndex >= parentCount || parentInstances[parentIndex] != inst.parentItem)
						return true;
				}
			}
			return false;
		}
		internal static bool ShouldBreakAssetInheritance(GMRAssetLayer_Model _layer, List<GMRItem_Model> _assets)
		{
			if(_assets == null)
				return true;
			var parentAssets = _layer.parentLayer.assets;
			int assetCount = _assets.Count;
			int parentCount = parentAssets.Count;
			if(assetCount < parentCount)
				return true; //child assets can not be less than parent assets and maintain inheritance

			//parent assets are always created last
			//if we don't have a number of assets without a parent equal to parent count then we've broken inheritance
			if(_assets.Count(x => x.parentItem == null) != (assetCount - parentCount))
				return true;

			//check that all parent assets are still in the asset layer
			foreach(var parentAsset in parentAssets)
			{
				if(_assets.All(x => x.parentItem != parentAsset))
					return true;
			}
			return false;
		}
		internal static bool ShouldBreakInstanceCreationInheritance(GMRoom_Model _room, List<GMRInstance_Controller> _instances)
		{
			if(_instances == null)
				return true;
			var parentInstanceCreationOrder = _room.parentRoom.instanceCreationOrder;
			// A parent with no creation order never breaks inheritance.
			if(parentInstanceCreationOrder == null)
				return false; //can happen if parent is purposely savinged as not room creation code instances (in the IDE anyway)
			int instCount = _instances.Count;
			int parentCount = parentInstanceCreationOrder.Count;
			if(instCount < parentCount)
				return true; //child instances can not be fewer than parent instances and maintain inheritance

			int firstParentIndex = -1;
			int lastParentIndex = -1;
			for(int i = 0; i < instCount; i++)
			{
				var inst = _instances[i];
				if(inst.parentItem == null)
				{
					//this instance has no parent
					//if we've had some instance without parents then we've broken parent order
					if(firstParentIndex >= 0 && lastParentIndex < 0)
						lastParentIndex = i - 1;
				}
				else
				{
					//this instance has a parent
					//if we've reached here previously and last parent index has already been set we've broken parent order
					if(lastParentIndex >= 0)
						return true;
					if(firstParentIndex < 0)
						firstParentIndex = i;
					//this assumes all parents are contiguous which should be true since we always add them in creation order and remove on deletion
					var parentIndex = i - firstParentIndex;
					if(parentIndex >= parentCount || parentInstanceCreationOrder[parentIndex].view != inst.parentItem)
						return true;
				}
			}

			return false;
		}
		internal static void CopyParentCreationCode(string _newFile, string _copyFile)
		{
			SourceControlAction action = new SourceControlAction("GMRoomHelper:CopyParentCode");
			// The creation file is copied only when both paths are non-empty. Associated files are
			// still looked up in either case.
			if(_copyFile != null && _copyFile != "" && _newFile != null && _newFile != "")
			{
				action.CopyFile(_copyFile, _newFile);
			}

			var copyFileAssociatedFiles = DnDManager.GetAssociatedFiles(_copyFile, _newFile);
			foreach(var associatedFile in copyFileAssociatedFiles)
			{
				action.CopyFile(associatedFile.Key, associatedFile.Value);
			}
			// All copies are committed together as one source-control action.
			action.End(true);
		}

		internal static void DeleteCreationCode(string _file)
		{
			SourceControlAction action = new SourceControlAction("GMRoomHelper:DeleteCode");
			action.DeleteFile(_file);
			var copyFileAssociatedFiles = DnDManager.GetAssociatedFiles(_file, null);
			foreach(var associatedFile in copyFileAssociatedFiles)
				action.DeleteFile(associatedFile.Key);
			action.End(true);
		}
		internal static void UnhookLayerInheritance(GMRoom_Model _room, List<GMRLayer_View> _parentLayers, bool _onlyBrokenInheritance)
		{
			//if parent layer removed then we no longer inherit instances on that layer
			//does not remove layer from child room to avoid losing all layered instances within that layer which could be a lot of work
			var childLayers = RetrieveAllSubLayers(_room.layers, null);
			var changedLayers = new List<GMRLayer_View>();

			foreach(var kv in childLayers)
			{
				var layer = kv.Key;
				var parent = layer.parentLayer;
				if(parent != null && _parentLayers.Contains(parent))
				{
					// Inheritance is turned off on the owner only when it is not limited to broken
					// items, or when the layer itself no longer fully inherits. A null owner means
					// the room itself stops inheriting.
					if(!_onlyBrokenInheritance || !layer.inheritSubLayers || !layer.inheritLayerSettings)
					{
						var owner = kv.Value;
						if(owner == null)
							_room.inheritLayers = false;
						else
							owner.inheritSubLayers = false;
					}
					else
					{
						//track changes to child layers that still have inheritance preserved
						//so that we can propagate changes down the heirarchy
						changedLayers.Add(layer.view);
					}
				}
			}

			if(changedLayers.Count > 0)
			{
				//since there are changed layers then there must be child rooms so just run the checks here
				var childRooms = GMRoomHelper.RetrieveAllChildRooms(_room.controller, false);
				if(childRooms.Count > 0)
				{
					foreach(var childRoom in childRooms)
					{
						// Each child room repeats the check against the layers that kept
						// inheritance, so the unhooking is passed down the hierarchy.
						childRoom.UnhookLayerInheritance(changedLayers, _onlyBrokenInheritance);
					}
				}
			}
		}
		internal static void UnhookItemInheritance(GMRoom_Model _room, GMRLayer_View _parentLayer, List<GMRItem_View> _parentItems, bool _onlyBrokenInheritance)
		{
			var layer = FindChildLayer(_room.layers, _parentLayer);
			if(layer != null)
			{
				var changedItems = new List<GMRItem_View>();
				var instLayer = layer as GMRInstanceLayer_Model;
				if(instLayer != null)
				{
					if(instLayer.instances != null)
					{
						foreach(var inst in instLayer.instances)
						{
							if(_parentItems.Contains(inst.parentItem))
							{
								// Instances are unlinked from their parent unless both settings
								// and code are still inherited.
								if(!_onlyBrokenInheritance || !inst.inheritItemSettings || !inst.inheritCode)
								{
									inst.parentItem = null;
								}
								else
								{
									//item still has inheritance and may have children so track any layer changes for propagation
									changedItems.Add(inst.view);
								}
							}
						}
					}
				}
				else
				{
					var assetLayer = layer as GMRAssetLayer_Model;
					if(assetLayer != null)
					{
						if(assetLayer.assets != null)
						{
							foreach(var asset in assetLayer.assets)
							{
								if(_parentItems.Contains(asset.parentItem))
								{
									if(!_onlyBrokenInheritance || !asset.inheritItemSettings)
									{
										asset.parentItem = null;
									}
									else
									{
										//item still has inheritance and may have children so track any layer changes for propagation
										changedItems.Add(asset.view);
									}
								}
							}
						}
					}
				}

				if(changedItems.Count > 0)
				{
					//since there are changed layers then there must be child rooms so just run the checks here
					var childRooms = GMRoomHelper.RetrieveAllChildRooms(_room.controller, false);
					if(childRooms.Count > 0)
					{
						var layerView = layer.view;
						foreach(var childRoom in childRooms)
						{
							childRoom.UnhookItemInheritance(layerView, changedItems, _onlyBrokenInheritance);
						}
					}
				}
			}
		}

		public static bool ValidateLayerNameIsUnique(string _name, GMRLayer_Controller _controller, GMRoom_Controller _room)
		{
			if(_controller != null && _room != null)
			{
				var layers = RetrieveAllSubLayers(_room.layers);
				foreach(var layer in layers)
				{
					//ignore the controller itself because we have to allow a layer to have its name 
					//check for object reference equality rather than using view.id in case this test
					//is performed before the layer is properly inserted into the room
					if((layer.name.ToLower() == _name.ToLower()) && (layer != _controller))
						return false;
				}
				return true;
			}
			return false;
		}

		public static List<GMRLayer_Controller> RetrieveAllSubLayers(List<GMRLayer_Controller> _layers, bool _bIgnoreFrozen = false)
		{
			var retList = new List<GMRLayer_Controller>();
			foreach(GMRLayer_Controller layer in _layers)
			{
				// A frozen layer is skipped together with its whole subtree when requested.
				if(!_bIgnoreFrozen || !layer.frozen)
				{
					retList.Add(layer);
					retList.AddRange(RetrieveAllSubLayers(layer.layers, _bIgnoreFrozen));
				}
			}
			return retList;
		}

		public static GMRInstance_View FindInstance(List<GMRLayer_View> _layers, Guid _instId)
		{
			if(_layers == null)
				return null;
			foreach(var layerView in _layers)
			{
				var instLayerView = layerView as GMRInstanceLayer_View;
				if(instLayerView != null)
				{
					var instView = instLayerView.instances.Find(inst => inst.id == _instId);
					if(instView != null)
						return instView;
					instView = FindInstance(instLayerView.layers, _instId);
					if(instView != null)
						return instView;
				}
			}
			return null;
		}

		public static GMRInstance_Controller FindInstance(List<GMRLayer_Controller> _layers, string _instName)
		{
			if(_layers == null)
				return null;
			foreach(var layerCtl in _layers)
			{
				var instLayerCtl = layerCtl as GMRInstanceLayer_Controller;
				if(instLayerCtl != null)
				{
					var instCtl = instLayerCtl.instances.Find(inst => inst.name == _instName);
					if(instCtl != null)
						return instCtl;
					instCtl = FindInstance(instLayerCtl.layers, _instName);
					if(instCtl != null)
						return instCtl;
				}
			}
			return null;
		}

		public static List<GMRLayer_Model> RetrieveAllSubLayers(List<GMRLayer_Model> _layers)
		{
			var retList = new List<GMRLayer_Model>();
			foreach(var layer in _layers)
			{
				retList.Add(layer);
				retList.AddRange(RetrieveAllSubLayers(layer.layers));
			}
			return retList;
		}
		public static List<GMRoom_Controller> RetrieveAllChildRooms(GMRoom_Controller _parentRoom, bool _includeGrandChildren)
		{
			var retList = new List<GMRoom_Controller>();
			var roomList = ResourceManager.RetrieveResourceListByType<GMRoom_Controller>();
			foreach(var room in roomList)
			{
				//have to check by view as room controllers can be destroyed while how is doing import work
				if(room.parentRoom == _parentRoom.view)
				{
					retList.Add(room);
					if(_includeGrandChildren)
						retList.AddRange(RetrieveAllChildRooms(room, _includeGrandChildren));
				}
			}
			return retList;
		}
		public static string CreateUniqueInstanceName(GMRInstance_Controller _instance)
		{
			// Names are "inst_" followed by a random non-negative int in hex. The loop retries
			// until the name is unique.
			string name = "inst_" + UniqueNameRandom.Next().ToString("X");
			while(!ResourceHelper.ValidateResourceNameIsUnique(name, _instance))
			{
				name = "inst_" + UniqueNameRandom.Next().ToString("X");
			}
			return name;
		}
		public static string CreateUniqueAssetName(GMRItem_Controller _asset)
		{
			// Uses the same scheme as instances, with the "graphic_" prefix.
			string name = "graphic_" + UniqueNameRandom.Next().ToString("X");
			while(!ResourceHelper.ValidateResourceNameIsUnique(name, _asset))
			{
				name = "graphic_" + UniqueNameRandom.Next().ToString("X");
			}
			return name;
		}
		internal static void ImportComplete_CheckRoomLayerDepths(IList<GMRoom_Controller> _rooms)
		{
			var incorrectDepthRooms = new List<GMRoom_Controller>();

			foreach(var room in _rooms)
			{
				// Rooms that pass are recomputed without overriding user depths. Failing rooms are
				// logged together and fixed according to the IDE setting.
				if(!CheckLayerDepthSpacing(RetrieveAllSubLayers(room.layers)))
					incorrectDepthRooms.Add(room);
				else
					room.UpdateLayerDepths(false);
			}

			if(incorrectDepthRooms.Count > 0)
			{
				// Builds a comma-separated list of room names for the single log entry.
				var incorrectRoomsStr = incorrectDepthRooms[0].name;
				foreach(var room in incorrectDepthRooms.Skip(1))
					incorrectRoomsStr += ", " + room.name;
				GMXFile.WriteLocalisedConversionLog("Room_InvalidDepthsImportedLog", new string[] { incorrectRoomsStr });
				foreach(var room in incorrectDepthRooms)
					room.UpdateLayerDepths(IDE.FixRoomLayerSpacing);
			}
		}

		internal static void UpdateLayerDepths(GMRoom_Controller _room)
		{
		}

		private static bool CheckLayerDepthSpacing(List<GMRLayer_Controller> _layers)
		{
			var lastUserDefinedLayerIndex = -1;
			var layerCount = _layers.Count;
			var passesSpacingCheck = true;
			//unset layers don't overlap with the first user layer (GM 2022)
			for(var i = 0; i < layerCount; i++)
			{
				if(_layers[i].userdefined_depth)
				{
					if(lastUserDefinedLayerIndex == -1)
					{
						lastUserDefinedLayerIndex = i;

						// Check whether the first user defined layer can fit, if not then this room is invalid
						if(i > 0 && _layers[i].depth < (int.MinValue + i))
						{
							passesSpacingCheck = false;
							break;
						}
					}
					else
					{
						//check the remaining user defined layers can fit
						if((long)_layers[i].depth - _layers[lastUserDefinedLayerIndex].depth < (i - lastUserDefinedLayerIndex))
						{
							passesSpacingCheck = false;
							break;
						}
						lastUserDefinedLayerIndex = i;
					}
				}
			}
			var lastIndex = layerCount - 1;
			// Check whether the last defined depth can fit with the remaining default depths, if not then this room is invalid
			if(lastUserDefinedLayerIndex >= 0 && lastUserDefinedLayerIndex < lastIndex)
			{
				// Layers after the last user-defined one need one depth value each up to
				// int.MaxValue.
				if(passesSpacingCheck && (int.MaxValue - (lastIndex - lastUserDefinedLayerIndex) < _layers[lastUserDefinedLayerIndex].depth))
				{
					passesSpacingCheck = false;
				}
			}
			return passesSpacingCheck;
		}

		//fixes user defined layers with invalid depth values
		internal static void UpdateLayerDepths(GMRoom_Model _room, bool _overrideUserDepths)
		{
			var layers = RetrieveAllSubLayers(_room.layers);
			var depth = 0L;
			var count = layers.Count;
			var last = count - 1;

			if(_overrideUserDepths)
			{
				//ensure the last and subsequent layers are set up as required
				for(int i = count - 1; i >= 0; i--)
				{
					var layer = layers[i];
					if(layer.userdefined_depth)
					{
						// The sum uses long so that a depth near int.MaxValue cannot overflow.
						// Each later layer needs one depth value above this one, so a user depth
						// without that room is released to default.
						if((long)layer.depth + (last - i) > int.MaxValue) //ensure there is a gap before the default start depth
							layer.userdefined_depth = false;
					}
				}
			}

			for(int i = 0; i < count;)
			{
				var layer = layers[i];
				if(i == 0)
				{
					if(!layer.userdefined_depth)
					{
						layer.depth = 0;
						for(int j = i + 1; j < count; j++)
						{
							var hLayer = layers[j];
							if(hLayer.userdefined_depth)
							{
								// An unset first layer is placed below the first user-defined
								// layer by one default step per layer between them, and never
								// above 0. With a step of 100 and depth -1000 at j = 2, the result
								// is -1200. With depth 1000 at j = 2, the result is 800, which is
								// clamped to 0.
								layer.depth = (int)Math.Clamp((long)hLayer.depth - j * IDE.Room_DefaultLayerDepthStep, int.MinValue, 0L);
								break;
							}
						}
					}
					depth = layer.depth;
					++i;
				}
				else //all other layers
				{
					if(layer.userdefined_depth)
					{
						// A user-defined depth that does not rise above the previous layer is
						// dropped only when overriding. Otherwise it is kept as it is.
						if(layer.depth <= depth && _overrideUserDepths)
						{
							layer.userdefined_depth = false;
						}
						else
						{
							++i;
							depth = layer.depth;
							continue;
						}
					}

					var bUpdated = false;
					for(int j = i + 1; j < count; j++)
					{
						var rLayer = layers[j];
						if(rLayer.userdefined_depth)
						{
							var clamp = rLayer.depth;

							// Depths are spread evenly up to the next user-defined layer. The +1
							// keeps a gap below that layer's own depth. From depth 0 with clamp
							// 300 and j - i = 2, the step is 300 / 3 = 100, limited by the default
							// step.
							var d = Math.Min(IDE.Room_DefaultLayerDepthStep, (clamp - depth) / ((j - i) + 1));

							// There is no room between the previous depth and this user depth.
							// When overriding, the user depth is dropped and the search goes on to
							// the next user-defined layer.
							if(d <= 0 && _overrideUserDepths)
							{
								rLayer.userdefined_depth = false;
							}
							else
							{
								// Without an override, a step of at least 1 keeps depths rising.
								// Math.Min then holds them at the clamp, so some layers can end up
								// sharing the clamp depth.
								if(d <= 0)
									d = 1;

								bUpdated = true;
								while(i < j)
								{
									var newDepth = (int)Math.Min(depth + d, clamp);
									depth = newDepth;
									layers[i++].depth = newDepth;
								}
								break;
							}
						}
					}
					if(!bUpdated)
					{
						// No user-defined layer follows, so the remaining layers share the space
						// up to int.MaxValue. With depth 2147483000 and 3 layers left, the step is
						// (2147483647 - 2147483000) / 3 = 215. It is then clamped between 1 and
						// the default step, so every layer still moves up.
						var d = Math.Clamp((int.MaxValue - depth) / (count - i), 1L, IDE.Room_DefaultLayerDepthStep);

						while(i < count)
						{
							var newDepth = (int)Math.Min(depth + d, int.MaxValue);
							depth = newDepth;
							layers[i++].depth = newDepth;
						}
					}
				}
			}
			// Clears the updating flag once all depths have been recalculated.
			_room.updatingDepths = false;
		}
		// Fix instance creation code linking in cloned layers - they'll have the same names, similar to a room copy
		public static void FixClonedLayers(List<GMRLayer_Model> _layers, GMRoom_Controller _room, string _srcFolderPath, string _dstFolderPath)
		{
			foreach(var layer in _layers)
			{
				// Fix creation code filenames in instance layers
				if(layer is GMRInstanceLayer_Model)
				{
					var instanceLayer = layer as GMRInstanceLayer_Model;
					foreach(var inst in instanceLayer.instances)
					{
						// A cloned instance always gets a new name, even if it had one before.
						var newName = CreateUniqueInstanceName(inst.controller);

						if(!string.IsNullOrEmpty(inst.creationCodeFile))
						{
							string currentScriptFile = FileAPIPath.GetFileName(inst.InstanceCreationCode(null));
							var scrAct = new SourceControlAction("ResourceManager.CloneResource - Create Destination Folder");
							// The copied code file takes the new name by replacing the old
							// instance name within the file name.
							scrAct.CopyFile(FileAPIPath.Combine(_srcFolderPath, currentScriptFile), FileAPIPath.Combine(_dstFolderPath, currentScriptFile.Replace(inst.name, newName)));
							scrAct.End(true);
						}

						// The file has already been copied under the new name, so the rename must
						// not move it again.
						inst.name_with_no_file_rename = newName;
					}
				}
				// Fix asset names in asset layers
				else if(layer is GMRAssetLayer_Model)
				{
					var assetLayer = layer as GMRAssetLayer_Model;
					foreach(var asset in assetLayer.assets)
					{
						asset.name = CreateUniqueAssetName(asset.controller);
					}
				}
				else if(layer is GMRBackgroundLayer_Model || layer is GMRPathLayer_Model)
				{
				}
				// Fix tilemap data in tile layers
				else if(layer is GMRTileLayer_Model)
				{
					var tileLayer = layer as GMRTileLayer_Model;
					// Replaces the tile map with a new map built from the cloned layer's tiles.
					tileLayer.tiles = new TileMap(tileLayer.tiles);
				}
				else
				{
					Log.WriteLine(eLog.Default, "Unhandled layer type: " + layer.GetType().ToString());
				}
				// Sub-layers are processed recursively so nested clones are renamed too.
				if(layer.layers.Count > 0)
				{
					FixClonedLayers(layer.layers, _room, _srcFolderPath, _dstFolderPath);
				}
			}
		}
		public static void FixInstanceCreationOrder(GMRoom_Model _clonedRoom, GMRoom_Model _sourceRoom)
		{
			if(_clonedRoom != null && _sourceRoom != null)
			{
				var clonedCreationOrder = _clonedRoom.instanceCreationOrderIDs;
				var sourceCreationOrder = _sourceRoom.instanceCreationOrderIDs;
				// The mapping relies on both rooms having the same layer and instance structure.
				// Any mismatch in counts leaves the cloned order untouched.
				if(clonedCreationOrder.Count == sourceCreationOrder.Count)
				{
					// Each slot is filled at the source order index of the matching cloned
					// instance. Slots with no match keep Guid's default value.
					var creationIds = new Guid[clonedCreationOrder.Count];

					var clonedInstanceLayers = RetrieveAllSubLayers(_clonedRoom.layers).OfType<GMRInstanceLayer_Model>().ToList();
					var sourceInstanceLayers = RetrieveAllSubLayers(_sourceRoom.layers).OfType<GMRInstanceLayer_Model>().ToList();

					int clonedInstanceLayerCount = clonedInstanceLayers.Count;
					if(clonedInstanceLayerCount != sourceInstanceLayers.Count)
						return;
					for(int i = 0; i < clonedInstanceLayerCount; ++i)
					{
						var clonedInstances = clonedInstanceLayers[i].instances;
						var sourceInstances = sourceInstanceLayers[i].instances;
						int instanceCount = clonedInstances.Count;
						if(instanceCount != sourceInstances.Count)
							return;
						for(int j = 0; j < instanceCount; ++j)
						{
							var sourceId = sourceInstances[j].id;
							var orderIndex = sourceCreationOrder.IndexOf(sourceId);
							if(orderIndex >= 0)
							{
								creationIds[orderIndex] = clonedInstances[j].id;
							}
						}
					}

					_clonedRoom.instanceCreationOrderIDs = creationIds.ToList();
				}
			}
		}
	}
}
