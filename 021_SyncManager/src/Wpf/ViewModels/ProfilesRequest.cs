using SyncManager.Core.Models;

namespace SyncManager.Wpf.ViewModels;

/// <summary>Pedido feito pela tela de perfis à tela principal.</summary>
public sealed record ProfilesRequest(ProfilesAction Action, SyncProfile? Profile);
