using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Moves the owner's player by its move input, relative to where it faces, plus any knockback.
/// </summary>
public class PlayerController : NetworkBehaviour
{
    [SerializeField] private InputReader inputReader;
    [SerializeField] private float moveSpeed = 5f;
    /// <summary>
    /// How fast knockback dies away; 5 leaves about a third of it after 0.2 s.
    /// </summary>
    [SerializeField] private float knockbackDamping = 5f;

    private Vector3 knockbackVelocity;

    public bool IsMoving => MoveInputMagnitude > 0.01f;
    public float MoveInputMagnitude => IsOwner ? Mathf.Clamp01(inputReader.MoveInput.magnitude) : 0f;

    private void Update()
    {
        Vector3 move = Vector3.zero;
        if (IsOwner)
        {
            Vector2 input = inputReader.MoveInput;
            move = transform.rotation * new Vector3(input.x, 0f, input.y);
            if (move.sqrMagnitude > 1f)
            {
                move = move.normalized;
            }
        }

        transform.position += (move * moveSpeed + knockbackVelocity) * Time.deltaTime;
        knockbackVelocity = Vector3.Lerp(knockbackVelocity, Vector3.zero, knockbackDamping * Time.deltaTime);
    }

    [Rpc(SendTo.Owner)]
    public void ApplyKnockbackRpc(Vector3 impulse)
    {
        knockbackVelocity += impulse;
    }
}
