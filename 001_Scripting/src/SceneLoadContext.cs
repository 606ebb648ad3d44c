using System;
using System.Collections.Generic;

using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;

internal sealed partial class GameWorld
{
    private sealed partial class SceneLoadContext
    {
        /// <summary>
        /// Creates the game object of a scene node, keeping its ids, with its components. The
        /// walk reaches a parent before its children, so the parent is already in the tree.
        /// </summary>
        public void CreateGameObject(SceneNode node)
        {
            GameObject gameObject = new GameObject(World, node.NodeId, node.ParentNodeId, node.Name);

            // The transform comes first: other components (physics) read the object's world matrix
            // while they are built.
            gameObject.AddComponent(new TransformComponent(gameObject, node.Transform));

            foreach (Component component in node.AllComponents)
            {
                if (component == node.Transform)
                    continue;

                Type componentType = component.GetType();
                Type loadedComponentType = ScriptComponent.componentTypeMap[componentType];
                ScriptComponent loadedComponent = (ScriptComponent)loadedComponentType.GetConstructor(new Type[2] { typeof(GameObject), componentType }).Invoke(new object[2] { gameObject, component });

                gameObject.AddComponent(loadedComponent);
            }

            World.GetSceneTree().AddNode(gameObject);
            LoadedObjects.Add(gameObject);
        }
    }
}
