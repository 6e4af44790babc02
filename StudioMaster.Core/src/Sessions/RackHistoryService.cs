/*
 * Undo/redo history of the mastering rack with four A-D snapshot slots. Each slot keeps its own
 * current state and its own undo and redo stacks, so switching slots compares whole racks while
 * undo stays within the active slot. Every state is stored and handed out as a MasteringParams
 * clone, so callers never share an object with the history. A state equal to the slot's current
 * one (same JSON) is not recorded.
 */
using System.Text.Json;
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Sessions;

public sealed class RackHistoryService
{
    private const int MaxUndoDepth = 100;

    private sealed class Slot
    {
        public MasteringParams? Current;
        public readonly List<MasteringParams> Undo = new();
        public readonly List<MasteringParams> Redo = new();
    }

    private readonly Slot[] _slots = [new(), new(), new(), new()];

    public int ActiveSlotIndex { get; private set; }

    public bool CanUndo => _slots[ActiveSlotIndex].Undo.Count > 0;

    public bool CanRedo => _slots[ActiveSlotIndex].Redo.Count > 0;

    /// <summary>Clears every slot and makes slot A (0) hold <paramref name="initial"/>.</summary>
    public void Initialize(MasteringParams initial)
    {
        for (var i = 0; i < _slots.Length; i++) _slots[i] = new Slot();
        ActiveSlotIndex = 0;
        _slots[0].Current = initial.Clone();
    }

    /// <summary>Records a new state in the active slot; false when it equals the current one.</summary>
    public bool RecordState(MasteringParams state) => Record(_slots[ActiveSlotIndex], state);

    public MasteringParams? Undo() => Step(_slots[ActiveSlotIndex], fromUndo: true);

    public MasteringParams? Redo() => Step(_slots[ActiveSlotIndex], fromUndo: false);

    /// <summary>
    /// Stores <paramref name="current"/> in the active slot, activates <paramref name="slotIndex"/>
    /// and returns its state; a slot never filled starts as a copy of <paramref name="current"/>.
    /// </summary>
    public MasteringParams SwitchSlot(int slotIndex, MasteringParams current)
    {
        Record(_slots[ActiveSlotIndex], current);
        ActiveSlotIndex = slotIndex;
        var target = _slots[slotIndex];
        target.Current ??= current.Clone();
        return target.Current.Clone();
    }

    /// <summary>
    /// Auto-master result: the primary rack goes to the active slot and the variations to the next
    /// two slots (wrapping after D); a null variation leaves its slot unchanged.
    /// </summary>
    public void ApplyVariationsToSlots(MasteringParams primary, MasteringParams? alt1, MasteringParams? alt2)
    {
        Record(_slots[ActiveSlotIndex], primary);
        if (alt1 is not null) Record(_slots[(ActiveSlotIndex + 1) % _slots.Length], alt1);
        if (alt2 is not null) Record(_slots[(ActiveSlotIndex + 2) % _slots.Length], alt2);
    }

    private static bool Record(Slot slot, MasteringParams state)
    {
        if (slot.Current is not null && Serialize(slot.Current) == Serialize(state)) return false;
        if (slot.Current is not null)
        {
            slot.Undo.Add(slot.Current);
            if (slot.Undo.Count > MaxUndoDepth) slot.Undo.RemoveAt(0);
        }
        slot.Current = state.Clone();
        slot.Redo.Clear();
        return true;
    }

    private static MasteringParams? Step(Slot slot, bool fromUndo)
    {
        var from = fromUndo ? slot.Undo : slot.Redo;
        var to = fromUndo ? slot.Redo : slot.Undo;
        if (from.Count == 0) return null;
        if (slot.Current is not null) to.Add(slot.Current);
        slot.Current = from[^1];
        from.RemoveAt(from.Count - 1);
        return slot.Current.Clone();
    }

    private static string Serialize(MasteringParams p) => JsonSerializer.Serialize(p, StudioMasterJson.Options);
}
