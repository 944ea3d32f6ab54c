/*
 * Shows one die. SetNumber and Rotate turn the model to the preset rotation for the face value,
 * and Rotate and Animate also trigger the animator and play the drop sound half a second later.
 * Opaque and Transparent swap the mesh materials according to whether the die belongs to the first
 * player. With a mask, Opaque shows a separate opaque model. OnDisable clears Number.
 */
using System.Collections.Generic;
using UnityEngine;

public class Dice : MonoBehaviour {
	
	/// <summary>
	/// Indexed by face value minus one, so face 1 uses element 0.
	/// </summary>
	[SerializeField] List<Quaternion> rotations;
	[SerializeField] Transform dice;
	[SerializeField] MeshRenderer diceMesh;
	[SerializeField] MeshRenderer diceOpaqueMesh;
	[SerializeField] Material[] defaultMaterials;
	[SerializeField] Material[] transparentMaterials;
	[SerializeField] GameObject opaqueModel;
	[SerializeField] GameObject mask;
	bool opaque = true;

	public DiceNumber Number;

	public void SetNumber(DiceNumber number)
	{
		if (!gameObject.activeInHierarchy)
		{
			gameObject.SetActive(true);
		}
		Number = number;
		dice.localRotation = rotations[number.Value - 1];
	}

	public void Animate(int animation)
	{
		GetComponent<Animator>().SetInteger("animation", animation);
		GetComponent<Animator>().SetTrigger("rotate");
		// The drop sound is delayed 0.5 s after the animation trigger.
		Invoke("PlaySound", 0.5f);
	}

	public void Rotate(DiceNumber number, int animation)
	{
		gameObject.SetActive(true);
		Number = number;
		dice.localRotation = rotations[number.Value - 1];
		GetComponent<Animator>().SetInteger("animation", animation);
		GetComponent<Animator>().SetTrigger("rotate");
		Invoke("PlaySound", 0.5f);
	}

	private void OnDisable()
	{
		Number = null;
	}

	void PlaySound()
	{
		FindObjectOfType<SoundSheduler>().PlayDiceDropSound();;
	}

	[ContextMenu("Opaque")]
	public void Opaque(bool firstPlayer, bool useMask = false)
	{
		opaque = true;
		// With a mask, the main mesh turns transparent while the separate opaque model and the
		// mask are shown. Without one, the main mesh is opaque and both extras are hidden.
		if (useMask)
		{
			diceMesh.materials = GetTransparentMaterials(firstPlayer);		
		}
		else
		{
			diceMesh.materials = GetOpaqueMaterials(firstPlayer);		
		}
		diceOpaqueMesh.materials = GetOpaqueMaterials(firstPlayer);		
		opaqueModel.SetActive(useMask);
		mask.SetActive(useMask);
	}

	[ContextMenu("Transparent")]
	public void Transparent(bool firstPlayer)
	{
		opaque = false;
		diceMesh.materials = GetTransparentMaterials(firstPlayer);
		opaqueModel.SetActive(false);
		mask.SetActive(false);

	}

	Material[] GetOpaqueMaterials(bool firstPlayer)
	{
		Material[] materials = new Material[defaultMaterials.Length];

		Material blackMaterial = defaultMaterials[0];
		Material whiteMaterial = defaultMaterials[1];

		// The first player gets black in slot 0 and white in slot 1, and the other player gets the
		// reverse.
		materials[firstPlayer ? 0 : 1] = blackMaterial;
		materials[firstPlayer ? 1 : 0] = whiteMaterial;

		return materials;
	}

	Material[] GetTransparentMaterials(bool firstPlayer)
	{
		Material[] materials = new Material[transparentMaterials.Length];
		// The first player gets transparent material 0 plus the white default. The other player
		// gets transparent material 1 plus the black default.
		if (firstPlayer)
		{
			materials[0] = transparentMaterials[0];
			materials[1] = defaultMaterials[1];
		}
		else
		{
			materials[0] = transparentMaterials[1];
			materials[1] = defaultMaterials[0];

		}
		return materials;
	}
}
