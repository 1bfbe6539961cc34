-- Base de datos de NotaDeEntrega.DA (SQL Server)
CREATE TABLE Transportistas_Remito (
    ID int IDENTITY(1,1) PRIMARY KEY,
    nombre nvarchar(255),
    razon_social nvarchar(255),
    cuit nvarchar(50),
    domicilio nvarchar(255)
)
GO
CREATE TABLE Plantillas (
    IDCliente nvarchar(255),
    cliente nvarchar(255),
    despacho nvarchar(255),
    documentoDeTransporte nvarchar(255),
    CUITimportadorExportador nvarchar(255),
    compradorVendedor nvarchar(255),
    pesoBrutoBultos nvarchar(255),
    CUITransportista nvarchar(255),
    medioDeTransporte nvarchar(255),
    cantidadDeBultos nvarchar(255),
    nroDeGuia nvarchar(255),
    matriculaMedioTransporte nvarchar(255),
    inscriptoEnIVA nvarchar(255),
    nombreCliente nvarchar(255),
    cuitCliente nvarchar(255),
    condicionIVACliente nvarchar(255),
    nombreClienteDomicilio nvarchar(255),
    CUITClienteDomicilio nvarchar(255),
    condicionIVADomicilio nvarchar(255),
    domicilio nvarchar(255),
    localidad nvarchar(255),
    CP nvarchar(255),
    nombreTransportista nvarchar(255),
    RazonSocialTransportista nvarchar(255),
    domicilioTransportista nvarchar(255)
)
GO
CREATE PROCEDURE SP_INSERTAR_PLANTILLA
    @idCliente nvarchar(255),
    @cliente nvarchar(255),
    @despacho nvarchar(255),
    @documentoDeTransporte nvarchar(255),
    @CUITimportadorExportador nvarchar(255),
    @compradorVendedor nvarchar(255),
    @pesoBrutoBultos nvarchar(255),
    @CUITransportista nvarchar(255),
    @mediodetransporte nvarchar(255),
    @cantidaddebultos nvarchar(255),
    @nroDeGuia nvarchar(255),
    @matriculaMedioTransporte nvarchar(255),
    @inscriptoenIVA nvarchar(255),
    @nombreCliente nvarchar(255),
    @cuitCliente nvarchar(255),
    @condicionIVACliente nvarchar(255),
    @nombreClienteDomicilio nvarchar(255),
    @cuitclienteDomicilio nvarchar(255),
    @condicionIVADomicilio nvarchar(255),
    @domicilio nvarchar(255),
    @localidad nvarchar(255),
    @CP nvarchar(255),
    @nombreTransportista nvarchar(255),
    @RazonSocialTransportista nvarchar(255),
    @domicilioTransportista nvarchar(255)
AS
INSERT INTO Plantillas (IDCliente, cliente, despacho, documentoDeTransporte, CUITimportadorExportador, compradorVendedor, pesoBrutoBultos, CUITransportista, medioDeTransporte, cantidadDeBultos, nroDeGuia, matriculaMedioTransporte, inscriptoEnIVA, nombreCliente, cuitCliente, condicionIVACliente, nombreClienteDomicilio, CUITClienteDomicilio, condicionIVADomicilio, domicilio, localidad, CP, nombreTransportista, RazonSocialTransportista, domicilioTransportista)
VALUES (@idCliente, @cliente, @despacho, @documentoDeTransporte, @CUITimportadorExportador, @compradorVendedor, @pesoBrutoBultos, @CUITransportista, @mediodetransporte, @cantidaddebultos, @nroDeGuia, @matriculaMedioTransporte, @inscriptoenIVA, @nombreCliente, @cuitCliente, @condicionIVACliente, @nombreClienteDomicilio, @cuitclienteDomicilio, @condicionIVADomicilio, @domicilio, @localidad, @CP, @nombreTransportista, @RazonSocialTransportista, @domicilioTransportista)
GO
